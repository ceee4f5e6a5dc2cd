/*
 * Serializable value and name pair, set by the constructor and editable afterwards.
 */
using System;

namespace eDoctor
{
    [Serializable]
    public class SanitaryStructure
    {
        public SanitaryStructure(string Value, string Name) {
            this.Value = Value;
            this.Name = Name;
        }
        public string Value { get; set; }
        public string Name { get; set; }
    }
}
