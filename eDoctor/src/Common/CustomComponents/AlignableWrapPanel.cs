/*
 * Lays out children left to right in rows, starting a new row when the next child would push the
 * row past the available width, and places each row at the left, centre or right. MeasureOverride
 * sums row sizes with the same wrapping rule that ArrangeOverride replays on the children's
 * DesiredSize, so the two loops must change together. A child wider than the available width
 * always gets a row of its own. ArrangeLine places one row, the children from start up to end
 * exclusive, at a given top offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.CustomComponents
{
    public class AlignableWrapPanel : Panel
    {
        /// <summary>
        /// AffectsArrange re-runs only the arrange pass on change, which is enough because
        /// alignment moves rows without changing the wrapping; the default is Left.
        /// </summary>
        public static readonly DependencyProperty HorizontalContentAlignmentProperty =
                DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(AlignableWrapPanel),
                new FrameworkPropertyMetadata(
                        HorizontalAlignment.Left,
                        FrameworkPropertyMetadataOptions.AffectsArrange));

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var size = new Size();
            var lineSize = new Size();

            var internalChildren = InternalChildren;

            for (var i = 0; i < internalChildren.Count; i++)
            {
                var child = internalChildren[i] as UIElement;

                // Each child is measured against the whole panel constraint, so its DesiredSize is
                // its width when alone; with an infinite width no finite child wraps.
                child.Measure(constraint);
                var sz = child.DesiredSize;

                // Example with width 100: a row at 60 plus a child of 50 gives 110 > 100, so the
                // row is added to the total and the child opens the next row.
                if (lineSize.Width + sz.Width > constraint.Width)
                {
                    size.Width = Math.Max(lineSize.Width, size.Width);
                    size.Height += lineSize.Height;
                    lineSize = sz;

                    if (sz.Width > constraint.Width) // Element is wider then the constraint - give it a separate line                                   
                    {
                        size.Width = Math.Max(sz.Width, size.Width);
                        size.Height += sz.Height;
                        lineSize = new Size();
                    }
                }
                else
                {
                    lineSize.Width += sz.Width;
                    lineSize.Height = Math.Max(sz.Height, lineSize.Height);
                }
            }
            // Closes the last open row; after an oversized child that row is empty and adds
            // nothing.
            size.Width = Math.Max(lineSize.Width, size.Width);
            size.Height += lineSize.Height;

            return size;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            int firstInLine = 0;
            var lineSize = new Size();
            double accumulatedHeight = 0;
            var internalChildren = InternalChildren;
            for (var i = 0; i < internalChildren.Count; i++)
            {
                Size sz = internalChildren[i].DesiredSize;

                if (lineSize.Width + sz.Width > arrangeBounds.Width)
                {
                    // Places the finished row, children firstInLine up to i exclusive; when the
                    // first child already overflows, this range is empty and nothing is placed.
                    ArrangeLine(accumulatedHeight, lineSize, arrangeBounds.Width, firstInLine, i);

                    accumulatedHeight += lineSize.Height;
                    lineSize = sz;

                    if (sz.Width > arrangeBounds.Width)
                    {
                        // The next row starts after the oversized child, because it is arranged here
                        // alone on its own row.
                        ArrangeLine(accumulatedHeight, sz, arrangeBounds.Width, i, i + 1);
                        accumulatedHeight += sz.Height;
                        lineSize = new Size();
                        firstInLine = i + 1;
                        continue;
                    }
                    firstInLine = i;
                }
                else
                {
                    lineSize.Width += sz.Width;
                    lineSize.Height = Math.Max(sz.Height, lineSize.Height);
                }
            }

            // Places the final row; this is skipped when the last child was oversized, because
            // firstInLine then equals Count.
            if (firstInLine < internalChildren.Count)
                ArrangeLine(accumulatedHeight, lineSize, arrangeBounds.Width, firstInLine, internalChildren.Count);
            return arrangeBounds;
        }

        void ArrangeLine(double y, Size lineSize, double boundsWidth, int start, int end)
        {
            double x = 0;
            // Example with bounds 300 and a row of 200: Center gives x 50 and Right gives 100. Any
            // other value, such as Left or Stretch, keeps 0. An oversized row gets a negative x.
            if (HorizontalContentAlignment == HorizontalAlignment.Center) x = (boundsWidth - lineSize.Width) / 2;
            else if (HorizontalContentAlignment == HorizontalAlignment.Right) x = boundsWidth - lineSize.Width;

            var children = InternalChildren;
            for (var i = start; i < end; i++)
            {
                var child = children[i] as UIElement;
                // Each child gets the full row height, so a shorter child is positioned within
                // that height by its own vertical alignment.
                child.Arrange(new Rect(x, y, child.DesiredSize.Width, lineSize.Height));
                x += child.DesiredSize.Width;
            }
        }
    }
}
