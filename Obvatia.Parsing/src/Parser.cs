using System.Collections.Generic;
using System.Linq;
using System.Text;
using HtmlAgilityPack;
using Obvatia.Parsing.Model;

namespace Obvatia.Parsing
{
    /// <summary>
    /// Reads the lines of the sync files and the tables of web pages by the layouts of
    /// ParsingConfigManager.ParsingConfig.
    /// </summary>
    public static class Parser
    {
        /// <summary>
        /// Parses text by the line layout named config. legend is the header line of the file,
        /// needed by layouts whose fields are found by column name. An unknown layout, or such a
        /// layout without a legend, throws ParseException.
        /// </summary>
        public static Line ParseLine(string text, string config, string legend = null)
        {
            ParsingConfig parsingConfig = ParsingConfigManager.ParsingConfig;
            LineConfig layout = parsingConfig.Lines.FirstOrDefault(l => l.Name == config);
            if (layout == null)
                throw new ParseException("No line layout " + config + ".", null);

            List<string> cells = SplitCells(text, layout);
            List<string> columns = null;
            if (layout.Fields.Any(f => f.Index == null))
            {
                if (legend == null)
                    throw new ParseException("Line layout " + config + " needs the legend line.", null);
                columns = SplitCells(legend, layout).Select(c => c.Trim()).ToList();
            }

            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (LineField field in layout.Fields)
            {
                int place = field.Index ?? columns.IndexOf(field.Column);
                values[field.Id] = place >= 0 && place < cells.Count ? cells[place] : "";
            }
            return new Line(layout, values, parsingConfig.DateFormats);
        }

        /// <summary>
        /// Reads the tables that the page named name configures from its HTML. A table is named
        /// as configured; its columns are named by its header cells (or by their position when it
        /// has none) and hold the de-entitized, trimmed text of their cells. A configured table
        /// that the HTML lacks is left out. An unknown page throws ParseException.
        /// </summary>
        public static PageData ParsePage(string html, string name)
        {
            Page page = ParsingConfigManager.ParsingConfig.Pages.FirstOrDefault(p => p.CodeName == name);
            if (page == null)
                throw new ParseException("No page " + name + ".", null);

            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(html);

            PageData data = new PageData { Name = name };
            foreach (TableConfig tableConfig in page.Tables)
            {
                HtmlNode tableNode = document.DocumentNode.SelectSingleNode(tableConfig.XPath);
                if (tableNode == null)
                    continue;

                Table table = new Table { Name = tableConfig.Name };
                HtmlNodeCollection rows = tableNode.SelectNodes("./thead/tr|./tbody/tr|./tr");
                foreach (HtmlNode row in rows ?? Enumerable.Empty<HtmlNode>())
                {
                    List<HtmlNode> headers = row.Elements("th").ToList();
                    List<HtmlNode> cells = row.Elements("td").ToList();
                    for (int i = 0; i < headers.Count; i++)
                        ColumnAt(table, i).Name = CellText(headers[i]);
                    for (int i = 0; i < cells.Count; i++)
                        ColumnAt(table, i).Values.Add(CellText(cells[i]));
                }
                data.Tables.Add(table);
            }
            return data;
        }

        private static Column ColumnAt(Table table, int index)
        {
            while (table.Columns.Count <= index)
                table.Columns.Add(new Column { Name = table.Columns.Count.ToString() });
            return table.Columns[index];
        }

        private static string CellText(HtmlNode cell)
        {
            return HtmlEntity.DeEntitize(cell.InnerText).Trim();
        }

        /// <summary>
        /// The cells of the text at the layout's separator; in a quoted layout a cell in double
        /// quotes loses them, and "" inside them stands for one quote.
        /// </summary>
        private static List<string> SplitCells(string text, LineConfig layout)
        {
            if (!layout.Quoted)
                return text.Split(layout.Separator).ToList();

            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool inQuotes = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"')
                {
                    if (inQuotes && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        cell.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }
                }
                else if (c == layout.Separator && !inQuotes)
                {
                    cells.Add(cell.ToString());
                    cell.Clear();
                }
                else
                {
                    cell.Append(c);
                }
            }
            cells.Add(cell.ToString());
            return cells;
        }
    }
}
