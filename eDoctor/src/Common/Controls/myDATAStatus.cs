/*
 * Pairs an integer ID with description text, both set at construction and publicly settable
 * afterwards.
 */
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    public class myDATAStatus
    {
        public int ID { get; set; }
        public string Description { get; set; }

        public myDATAStatus(int ID, string description)
        {
            // The parameter ID hides the property of the same name, so this is required here.
            this.ID = ID;
            Description = description;
        }
    }
}
