/*
 * Immutable label/value pair that the exporters write as one two-cell row of a sheet's information
 * block.
 */
namespace eDoctor.Common
{
    public class InfoSectionObj
    {
        private string _label;
        private string _value;

        public InfoSectionObj(string label, string value)
        {
            _label = label;
            _value = value;
        }
        public string Label { get { return _label; } }
        public string Value { get { return _value; } }
    }
}
