using System;
using System.Collections.Generic;
using System.Globalization;

namespace Obvatia.Parsing.Model
{
    /// <summary>
    /// One parsed line: the raw text of each field of its layout ("" for a cell the line lacks).
    /// </summary>
    public class Line
    {
        private readonly LineConfig config;
        private readonly Dictionary<string, string> values;
        private readonly string[] dateFormats;

        internal Line(LineConfig config, Dictionary<string, string> values, string[] dateFormats)
        {
            this.config = config;
            this.values = values;
            this.dateFormats = dateFormats;
        }

        /// <summary>
        /// The field's text as the line holds it (not trimmed, "&amp;nbsp;" kept); a field that
        /// the layout does not have throws ParseException.
        /// </summary>
        public string GetStringFieldValue(string fieldId)
        {
            string value;
            if (!values.TryGetValue(fieldId, out value))
                throw new ParseException("Line " + config.Name + " has no field " + fieldId + ".", null);
            return value;
        }

        /// <summary>
        /// Replaces the field's text; a field that the layout does not have throws ParseException.
        /// </summary>
        public void SetStringFieldValue(string fieldId, string value)
        {
            if (!values.ContainsKey(fieldId))
                throw new ParseException("Line " + config.Name + " has no field " + fieldId + ".", null);
            values[fieldId] = value;
        }

        /// <summary>
        /// The field read as a date in one of the configured formats; null when it is empty or
        /// reads as none of them.
        /// </summary>
        public DateTime? GetDateFieldValue(string fieldId)
        {
            DateTime result;
            if (DateTime.TryParseExact(GetStringFieldValue(fieldId).Trim(), dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return null;
        }

        /// <summary>
        /// True when the field holds the bit "1".
        /// </summary>
        public bool GetBooleanFieldValueFromBit(string fieldId)
        {
            return GetStringFieldValue(fieldId).Trim() == "1";
        }
    }

    /// <summary>
    /// The tables read from a page, by the names that the page's configuration gives them.
    /// </summary>
    public class PageData
    {
        public string Name { get; internal set; }

        public List<Table> Tables { get; } = new List<Table>();
    }

    public class Table
    {
        public string Name { get; internal set; }

        public List<Column> Columns { get; } = new List<Column>();
    }

    /// <summary>
    /// A column: its header text and the text of its cells, top to bottom.
    /// </summary>
    public class Column
    {
        public string Name { get; internal set; }

        public List<string> Values { get; } = new List<string>();
    }
}
