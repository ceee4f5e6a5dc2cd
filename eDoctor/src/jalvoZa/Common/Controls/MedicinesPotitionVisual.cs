/*
 * Plain data holder that pairs a name with a double placement value and an integer font size.
 */
using System.Net.Http.Headers;

namespace jalvoZa.Common.Controls
{
    public class MedicinesPotitionVisual
    {
        public string name { get; set; }
        public double textPlacement { get; set; }

        public int fontSize { get; set; }
    }
}
