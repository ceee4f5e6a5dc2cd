// Stand-in for Telerik UI for WPF (not served by any registry): the format providers. They are
// plain renderers: the PDF provider writes the document's text, a line per paragraph or table row,
// on A4 pages through iTextSharp in the DejaVu font that the program ships (images are left out);
// the HTML provider reads an HTML text into paragraphs of plain text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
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
    using iTextSharp.text;
    using iTextSharp.text.pdf;

    public class PdfFormatProvider
    {
        private const float FontSize = 8;
        private const float Margin = 36;

        /// <summary>
        /// Writes the document's text with iTextSharp in DejaVu Sans Mono (Assets next to the
        /// program), embedded with Identity-H encoding so that Greek prints as it is; each section
        /// starts a page.
        /// </summary>
        public void Export(RadDocument document, Stream output)
        {
            var pageSize = document.SectionDefaultPageOrientation == PageOrientation.Landscape ? PageSize.A4.Rotate() : PageSize.A4;
            var pdf = new iTextSharp.text.Document(pageSize, Margin, Margin, Margin, Margin);
            var writer = PdfWriter.GetInstance(pdf, output);
            writer.CloseStream = false;
            var font = new iTextSharp.text.Font(BaseFont.CreateFont(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "DejaVuSansMono.ttf"), BaseFont.IDENTITY_H, BaseFont.EMBEDDED), FontSize);
            pdf.Open();
            foreach (var section in document.Sections)
            {
                pdf.NewPage();
                foreach (var line in DocumentText.Lines(section))
                {
                    pdf.Add(new iTextSharp.text.Paragraph(FontSize * 1.25f, line.Length == 0 ? " " : line.Replace("\r", "").Replace('\t', ' '), font));
                }
            }
            writer.PageEmpty = false;
            pdf.Close();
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
