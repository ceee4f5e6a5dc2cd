using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Obvatia.Parsing.Model
{
    /// <summary>
    /// Holds the parsing configuration, read once from ParsingConfig.xml, which this assembly
    /// carries: the line layouts of the sync files and the pages of the web sites.
    /// </summary>
    public static class ParsingConfigManager
    {
        private static readonly Lazy<ParsingConfig> config = new Lazy<ParsingConfig>(Load);

        public static ParsingConfig ParsingConfig
        {
            get { return config.Value; }
        }

        private static ParsingConfig Load()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Obvatia.Parsing.ParsingConfig.xml"))
            {
                return ParsingConfig.FromXml(XDocument.Load(stream).Root);
            }
        }
    }

    /// <summary>
    /// The line layouts, the pages and the date formats that date fields are read with.
    /// </summary>
    public class ParsingConfig
    {
        public List<LineConfig> Lines { get; private set; }

        public List<Page> Pages { get; private set; }

        public string[] DateFormats { get; private set; }

        internal static ParsingConfig FromXml(XElement root)
        {
            return new ParsingConfig
            {
                DateFormats = ((string)root.Attribute("DateFormats")).Split('|'),
                Lines = root.Element("Lines").Elements("Line").Select(LineConfig.FromXml).ToList(),
                Pages = root.Element("Pages").Elements("Page").Select(Page.FromXml).ToList()
            };
        }
    }

    /// <summary>
    /// The layout of one kind of line: its cells are split at Separator (and, when Quoted, each
    /// cell may stand in double quotes, a separator inside them counting as text). A field takes
    /// the cell at its Index; a field without Index takes the cell under its column in the legend
    /// line that the caller gives, the column named by Column or else by the field's Id.
    /// </summary>
    public class LineConfig
    {
        public string Name { get; private set; }

        public char Separator { get; private set; }

        public bool Quoted { get; private set; }

        public List<LineField> Fields { get; private set; }

        internal static LineConfig FromXml(XElement element)
        {
            return new LineConfig
            {
                Name = (string)element.Attribute("Name"),
                Separator = ((string)element.Attribute("Separator"))[0],
                Quoted = (bool?)element.Attribute("Quoted") ?? false,
                Fields = element.Elements("Field").Select(f => new LineField
                {
                    Id = (string)f.Attribute("Id"),
                    Index = (int?)f.Attribute("Index"),
                    Column = (string)f.Attribute("Column") ?? (string)f.Attribute("Id")
                }).ToList()
            };
        }
    }

    public class LineField
    {
        public string Id { get; internal set; }

        public int? Index { get; internal set; }

        public string Column { get; internal set; }
    }

    /// <summary>
    /// A page of a web site: the HTML ids of its fields and where its tables are (an XPath).
    /// </summary>
    public class Page
    {
        private Dictionary<string, string> fieldHtmlIds;

        public string CodeName { get; private set; }

        public List<TableConfig> Tables { get; private set; }

        /// <summary>
        /// The HTML id of the page's field; a field the page does not have throws ParseException.
        /// </summary>
        public string GetFieldHtmlId(string fieldId)
        {
            string htmlId;
            if (!fieldHtmlIds.TryGetValue(fieldId, out htmlId))
                throw new ParseException("Page " + CodeName + " has no field " + fieldId + ".", null);
            return htmlId;
        }

        internal static Page FromXml(XElement element)
        {
            return new Page
            {
                CodeName = (string)element.Attribute("CodeName"),
                fieldHtmlIds = element.Elements("Field").ToDictionary(f => (string)f.Attribute("Id"), f => (string)f.Attribute("HtmlId")),
                Tables = element.Elements("Table").Select(t => new TableConfig
                {
                    Name = (string)t.Attribute("Name"),
                    XPath = (string)t.Attribute("XPath")
                }).ToList()
            };
        }
    }

    public class TableConfig
    {
        public string Name { get; internal set; }

        public string XPath { get; internal set; }
    }
}
