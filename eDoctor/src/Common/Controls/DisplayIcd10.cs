/*
 * Holds a code and a label as two settable strings, with no logic.
 */
#region Using Directives
using System.ServiceModel;
#endregion

namespace eDoctor.Common.Controls
{
    public class DisplayICD10
    {
        public string preIcd10Code { get; set; }
        public string preIcd10Label { get; set; }
    }
}
