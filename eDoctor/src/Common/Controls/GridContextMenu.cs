/*
 * Context menu for a Telerik grid that, each time it opens, stores the grid row it was opened over
 * in a bindable dependency property.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows;

namespace eDoctor.Common.Controls
{
    public class GridContextMenu : RadContextMenu
    {
        public GridViewRow ClickedRow
        {
            get
            {
                return (GridViewRow)GetValue(ClickedRowProperty);
            }
            set
            {
                SetValue(ClickedRowProperty, value);
            }
        }

        public static readonly DependencyProperty ClickedRowProperty =
          DependencyProperty.Register("ClickedRow", typeof(GridViewRow), typeof(GridContextMenu), null);

        protected override void OnOpened(Telerik.Windows.RadRoutedEventArgs e)
        {
            base.OnOpened(e);
            // Clearing first forces a value change even when the same row is clicked again, so
            // bindings to ClickedRow refresh on every opening.
            this.ClickedRow = null;
            this.ClickedRow = this.GetClickedElement<GridViewRow>();
        }
    }
}
