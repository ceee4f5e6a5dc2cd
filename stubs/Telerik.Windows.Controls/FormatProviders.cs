// Stand-in for Telerik UI for WPF (not served by any registry): the format providers. They are
// plain renderers: the PDF provider writes the document's text, a line per paragraph or table row,
// on A4 pages in the simplest valid PDF (Courier; characters outside Windows-1252 print as '?',
// images are left out); the HTML provider reads an HTML text into paragraphs of plain text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.FormatProviders
{
    internal static class DocumentText
    {
        /// <summary>The text of the section: one line per paragraph, one per table row (cells joined by " | ").</summary>
        public static IEnumerable<string> Lines(Section section)
        {
            return section.Blocks.SelectMany(Lines);
        }

        private static IEnumerable<string> Lines(Block block)
        {
            if (block is Paragraph paragraph)
                return new[] { string.Concat(paragraph.Inlines.OfType<Span>().Select(s => s.Text)) };
            if (block is Table table)
                return table.Rows.Select(r => string.Join(" | ", r.Cells.Select(c => string.Join(" ", c.Blocks.SelectMany(Lines)).Trim())));
            return new string[0];
        }
    }
}

namespace Telerik.Windows.Documents.FormatProviders.Pdf
{
    public class PdfFormatProvider
    {
        private const float FontSize = 8;
        private const float Margin = 36;

        public void Export(RadDocument document, Stream output)
        {
            bool landscape = document.SectionDefaultPageOrientation == PageOrientation.Landscape;
            float width = landscape ? 842 : 595, height = landscape ? 595 : 842;
            int perLine = (int)((width - 2 * Margin) / (FontSize * 0.6f));
            int perPage = (int)((height - 2 * Margin) / (FontSize * 1.25f));

            var pages = new List<List<string>>();
            foreach (var section in document.Sections)
            {
                var lines = DocumentText.Lines(section)
                    .SelectMany(l => l.Replace("\r", "").Split('\n'))
                    .SelectMany(l => Wrap(l, perLine)).ToList();
                for (int i = 0; i == 0 || i < lines.Count; i += perPage)
                {
                    pages.Add(lines.Skip(i).Take(perPage).ToList());
                }
            }
            if (pages.Count == 0)
                pages.Add(new List<string>());

            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>"
            };
            foreach (var page in pages)
            {
                var content = new StringBuilder();
                content.AppendFormat(CultureInfo.InvariantCulture, "BT /F1 {0} Tf {1} TL {2} {3} Td\n", FontSize, FontSize * 1.25f, Margin, height - Margin - FontSize);
                foreach (var line in page)
                {
                    content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                }
                content.Append("ET");
                int number = objects.Count + 1;
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + width + " " + height + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (number + 1) + " 0 R >>");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }

            var encoding = Encoding.GetEncoding(1252, new EncoderReplacementFallback("?"), DecoderFallback.ReplacementFallback);
            var pdf = new MemoryStream();
            var offsets = new List<long>();
            Action<string> write = text => { var bytes = encoding.GetBytes(text); pdf.Write(bytes, 0, bytes.Length); };
            write("%PDF-1.4\n");
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Position);
                write((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            long xref = pdf.Position;
            write("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(offsets.Select(o => o.ToString("D10") + " 00000 n \n")));
            write("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            pdf.WriteTo(output);
        }

        private static IEnumerable<string> Wrap(string line, int width)
        {
            line = line.Replace('\t', ' ');
            if (line.Length == 0)
                yield return line;
            for (int i = 0; i < line.Length; i += width)
            {
                yield return line.Substring(i, Math.Min(width, line.Length - i));
            }
        }
    }
}

namespace Telerik.Windows.Documents.FormatProviders.Html
{
    public class HtmlImportSettings
    {
        public bool UseDefaultStylesheetForFontProperties { get; set; }

        public bool UseHtmlHeadingStyles { get; set; }
    }

    public class HtmlFormatProvider
    {
        public HtmlImportSettings ImportSettings { get; set; } = new HtmlImportSettings();

        /// <summary>A document of one section: a paragraph per block of the HTML text, tags dropped.</summary>
        public RadDocument Import(string input)
        {
            var text = Regex.Replace(input, @"<(head|style|script)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<(br|/?(p|div|li|tr|h[1-6]|table|ul|ol))\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));

            var section = new Section();
            foreach (var line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                var paragraph = new Paragraph();
                paragraph.Inlines.Add(new Span(line));
                section.Blocks.Add(paragraph);
            }
            var document = new RadDocument();
            document.Sections.Add(section);
            return document;
        }
    }
}
