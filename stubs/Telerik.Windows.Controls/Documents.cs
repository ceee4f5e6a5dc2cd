// Stand-in for Telerik UI for WPF (not served by any registry): the document model that the
// program builds reports from (RadDocument, sections, paragraphs, spans, tables), kept as plain
// objects. Laying the document out is left to the format providers and to RadRichTextBox.
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.UI.TextDecorations.DecorationProviders;

namespace Telerik.Windows.Documents.Model
{
    public class RadDocument
    {
        public static readonly SizeF MAX_DOCUMENT_SIZE = new SizeF(float.MaxValue, float.MaxValue);

        public Collection<Section> Sections { get; } = new Collection<Section>();

        public double LineSpacing { get; set; } = 1;

        public double ParagraphDefaultSpacingAfter { get; set; } = 12;

        public DocumentLayoutMode LayoutMode { get; set; }

        public PageOrientation SectionDefaultPageOrientation { get; set; }

        public Padding SectionDefaultPageMargin { get; set; } = new Padding(48);

        public SizeF DesiredSize { get; private set; }

        /// <summary>
        /// Only copies the available size into DesiredSize and lays nothing out, unlike Telerik,
        /// where Measure lays out the document and DesiredSize becomes the size its content needs.
        /// </summary>
        public void Measure(SizeF availableSize)
        {
            DesiredSize = availableSize;
        }

        /// <summary>
        /// Empty in this stub; in Telerik, Arrange places the measured document within the given
        /// rectangle.
        /// </summary>
        public void Arrange(RectangleF finalRect)
        {
        }
    }

    public enum DocumentLayoutMode
    {
        /// <summary>
        /// Only Paged exists here; Telerik's enum also has Flow and other layout modes.
        /// </summary>
        Paged
    }

    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    public class Section
    {
        public Collection<Block> Blocks { get; } = new Collection<Block>();
    }

    public abstract class Block
    {
    }

    public class Paragraph : Block
    {
        public Collection<Inline> Inlines { get; } = new Collection<Inline>();

        public double? FontSize { get; set; }

        public RadTextAlignment TextAlignment { get; set; }

        public double? SpacingAfter { get; set; }

        public double SpacingBefore { get; set; }
    }

    public abstract class Inline
    {
    }

    public class Span : Inline
    {
        public Span()
        {
        }

        public Span(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public double FontSize { get; set; } = 12;

        public Color ForeColor { get; set; } = Colors.Black;

        public FontWeight FontWeight { get; set; } = FontWeights.Normal;

        public IUnderlineUIDecorationProvider UnderlineDecoration { get; set; }
    }

    public class ImageInline : Inline
    {
        public ImageInline(Stream stream)
        {
            Data = stream.ToArray();
        }

        public byte[] Data { get; }

        public Size Size { get; set; }
    }

    internal static class StreamExtensions
    {
        public static byte[] ToArray(this Stream stream)
        {
            if (stream is MemoryStream memory)
                return memory.ToArray();
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }
    }

    public class Table : Block
    {
        public Collection<TableRow> Rows { get; } = new Collection<TableRow>();

        public TableBorders Borders { get; set; }
    }

    public class TableRow
    {
        public Collection<TableCell> Cells { get; } = new Collection<TableCell>();
    }

    public class TableCell
    {
        public Collection<Block> Blocks { get; } = new Collection<Block>();

        public Color Background { get; set; }

        public int ColumnSpan { get; set; } = 1;

        public Padding Padding { get; set; }

        public TableWidthUnit PreferredWidth { get; set; }

        public TableCellBorders Borders { get; set; }

        public RadTextAlignment TextAlignment { get; set; }
    }

    public enum TableWidthUnitType
    {
        Fixed,
        Percent
    }

    public class TableWidthUnit
    {
        public TableWidthUnit(float value) : this(TableWidthUnitType.Fixed, value)
        {
        }

        public TableWidthUnit(TableWidthUnitType type, float value)
        {
            Type = type;
            Value = value;
        }

        public TableWidthUnitType Type { get; }

        public float Value { get; }
    }

    public enum BorderStyle
    {
        /// <summary>
        /// Only None and Single exist here; Telerik also defines dotted, dashed, double and other
        /// border styles.
        /// </summary>
        None,
        Single
    }

    public class Border
    {
        public Border() : this(1, BorderStyle.Single, Colors.Black)
        {
        }

        public Border(BorderStyle style) : this(1, style, Colors.Black)
        {
        }

        public Border(BorderStyle style, Color color) : this(1, style, color)
        {
        }

        public Border(float thickness, BorderStyle style, Color color)
        {
            Thickness = thickness;
            Style = style;
            Color = color;
        }

        public float Thickness { get; }

        public BorderStyle Style { get; }

        public Color Color { get; }
    }

    public class TableBorders
    {
        public TableBorders(Border all)
        {
            All = all;
        }

        public Border All { get; }
    }

    public class TableCellBorders
    {
        public TableCellBorders(Border left, Border top, Border right, Border bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public Border Left { get; }

        public Border Top { get; }

        public Border Right { get; }

        public Border Bottom { get; }
    }

    public struct PointF
    {
        public static readonly PointF Empty = new PointF();

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }

        public float Y { get; }
    }

    public struct SizeF
    {
        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }

        public float Height { get; }
    }

    public struct RectangleF
    {
        public RectangleF(PointF location, SizeF size)
        {
            Location = location;
            Size = size;
        }

        public PointF Location { get; }

        public SizeF Size { get; }
    }
}

namespace Telerik.Windows.Documents.Layout
{
    public enum RadTextAlignment
    {
        Left,
        Center,
        Right
    }

    public struct Padding
    {
        public Padding(int all)
        {
            Left = Top = Right = Bottom = all;
        }

        public int Left { get; }

        public int Top { get; }

        public int Right { get; }

        public int Bottom { get; }
    }
}

namespace Telerik.Windows.Documents.UI.TextDecorations.DecorationProviders
{
    public interface IUnderlineUIDecorationProvider
    {
    }

    public static class UnderlineTypes
    {
        public static readonly IUnderlineUIDecorationProvider Line = new LineUnderline();

        private class LineUnderline : IUnderlineUIDecorationProvider
        {
        }
    }
}
