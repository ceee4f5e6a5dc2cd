// Stand-in for Telerik UI for WPF (not served by any registry): RadRichTextBox on WPF's
// RichTextBox. It holds a RadDocument and shows it as a FlowDocument: paragraphs with their
// spans, tables with their cells.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.Model;
using Flow = System.Windows.Documents;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Shows its RadDocument by rebuilding a WPF FlowDocument from it on Loaded and after each
    /// change here, so text typed into the box never reaches Document, whereas Telerik's control
    /// edits its RadDocument itself.
    /// </summary>
    public class RadRichTextBox : RichTextBox
    {
        private RadDocument _document = NewDocument();

        public RadRichTextBox()
        {
            Loaded += (s, e) => Show();
        }

        public new RadDocument Document
        {
            get { return _document; }
            set
            {
                _document = value ?? NewDocument();
                Show();
            }
        }

        /// <summary>Adds the text at the end of the document's last paragraph.</summary>
        public void Insert(string text)
        {
            // Appends after the last paragraph's text, where Telerik's Insert puts the text at the
            // caret.
            var section = _document.Sections.LastOrDefault();
            if (section == null)
                _document.Sections.Add(section = new Section());
            if (!(section.Blocks.LastOrDefault() is Paragraph paragraph))
                section.Blocks.Add(paragraph = new Paragraph());
            paragraph.Inlines.Add(new Span(text));
            Show();
        }

        /// <summary>Aligns every paragraph of the document.</summary>
        public void ChangeTextAlignment(RadTextAlignment alignment)
        {
            // Aligns every paragraph, where Telerik aligns only the selected paragraphs or the one
            // holding the caret.
            foreach (var paragraph in _document.Sections.SelectMany(s => s.Blocks).OfType<Paragraph>())
            {
                paragraph.TextAlignment = alignment;
            }
            Show();
        }

        private static RadDocument NewDocument()
        {
            var document = new RadDocument();
            document.Sections.Add(new Section());
            return document;
        }

        private void Show()
        {
            var flow = new Flow.FlowDocument { LineHeight = double.NaN };
            foreach (var block in _document.Sections.SelectMany(s => s.Blocks))
            {
                flow.Blocks.Add(ToFlow(block));
            }
            base.Document = flow;
        }

        private Flow.Block ToFlow(Block block)
        {
            if (block is Table table)
            {
                var rows = new Flow.TableRowGroup();
                foreach (var row in table.Rows)
                {
                    var flowRow = new Flow.TableRow();
                    foreach (var cell in row.Cells)
                    {
                        var flowCell = new Flow.TableCell { ColumnSpan = cell.ColumnSpan, Background = new SolidColorBrush(cell.Background) };
                        foreach (var inner in cell.Blocks)
                        {
                            flowCell.Blocks.Add(ToFlow(inner));
                        }
                        flowRow.Cells.Add(flowCell);
                    }
                    rows.Rows.Add(flowRow);
                }
                var flowTable = new Flow.Table();
                flowTable.RowGroups.Add(rows);
                return flowTable;
            }
            var paragraph = (Paragraph)block;
            var flowParagraph = new Flow.Paragraph
            {
                Margin = new Thickness(0, paragraph.SpacingBefore, 0, paragraph.SpacingAfter ?? _document.ParagraphDefaultSpacingAfter),
                TextAlignment = paragraph.TextAlignment == RadTextAlignment.Center ? TextAlignment.Center
                    : paragraph.TextAlignment == RadTextAlignment.Right ? TextAlignment.Right : TextAlignment.Left
            };
            if (paragraph.FontSize.HasValue)
                flowParagraph.FontSize = paragraph.FontSize.Value;
            foreach (var span in paragraph.Inlines.OfType<Span>())
            {
                var run = new Flow.Run(span.Text) { FontSize = span.FontSize, FontWeight = span.FontWeight, Foreground = new SolidColorBrush(span.ForeColor) };
                if (span.UnderlineDecoration != null)
                    run.TextDecorations = TextDecorations.Underline;
                flowParagraph.Inlines.Add(run);
            }
            return flowParagraph;
        }
    }
}
