namespace eDoctor.Common
{
    /// <summary>
    /// Immutable label/value pair shown as one row of the two-column info table at the top of the
    /// PDF. Either part may be null; the exporter writes an empty cell for it.
    /// </summary>
    public class InfoSection
    {
        #region fields
        private readonly string _label;
        private readonly string _value;
        #endregion

        #region ctor
        public InfoSection(string label, string value)
        {
            _label = label;
            _value = value;
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets the the label of the info item.
        /// </summary>
        public string Label
        {
            get
            {
                // Returns the label exactly as given to the constructor, which may be null.
                return this._label;
            }
        }

        /// <summary>
        /// Gets the value of the info item.
        /// </summary>
        public string Value
        {
            get
            {
                return this._value;
            }
        }

        #endregion
    }

}
