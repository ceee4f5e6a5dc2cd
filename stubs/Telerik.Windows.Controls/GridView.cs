// Stand-in for Telerik UI for WPF (not served by any registry): RadGridView, built around a WPF
// DataGrid. Its Items is a view over ItemsSource that applies the filter, sort and group
// descriptors; the DataGrid shows that view, one GridViewRow per item, and each cell's content
// sits in a GridViewCell.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    public class RadGridView : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(RadGridView),
            new PropertyMetadata(null, (d, e) => ((RadGridView)d).OnItemsSourceChanged()));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(RadGridView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RadGridView)d)._grid.SelectedItem = e.NewValue));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly", typeof(bool), typeof(RadGridView),
            new PropertyMetadata(false, (d, e) => ((RadGridView)d)._grid.IsReadOnly = (bool)e.NewValue));

        private readonly GridViewDataGrid _grid;
        private readonly ListCollectionView _shown;
        private bool _generated;

        public RadGridView()
        {
            Columns = new GridViewColumnCollection(this);
            FilterDescriptors = new FilterDescriptorCollection();
            SortDescriptors = new SortDescriptorCollection();
            GroupDescriptors = new GroupDescriptorCollection();
            Items = new DataItemCollection(this, FilterDescriptors, SortDescriptors, GroupDescriptors);
            AutoGenerateColumns = true;

            _shown = new ListCollectionView(Items);
            _grid = new GridViewDataGrid { AutoGenerateColumns = false, ItemsSource = _shown, CanUserAddRows = false };
            var header = new FrameworkElementFactory(typeof(TextBlock));
            header.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            header.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            _grid.GroupStyle.Add(new GroupStyle { HeaderTemplate = new DataTemplate { VisualTree = header } });
            // RowLoaded fires here only for the data rows that DataGrid's LoadingRow reports;
            // Telerik also raises it for header and footer rows.
            _grid.LoadingRow += (s, e) => RowLoaded?.Invoke(this, new RowLoadedEventArgs((GridViewRowItem)e.Row));
            _grid.SelectionChanged += OnGridSelectionChanged;
            _grid.Sorting += OnGridSorting;
            AddVisualChild(_grid);
            Items.Refreshed += ShowView;
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public IList SelectedItems => _grid.SelectedItems;

        /// <summary>The items as shown: filtered, sorted and grouped by the descriptors.</summary>
        public DataItemCollection Items { get; }

        public GridViewColumnCollection Columns { get; }

        public FilterDescriptorCollection FilterDescriptors { get; }

        public SortDescriptorCollection SortDescriptors { get; }

        public GroupDescriptorCollection GroupDescriptors { get; }

        /// <summary>Columns for the item type's public properties when ItemsSource is set and no column is declared.</summary>
        public bool AutoGenerateColumns { get; set; }

        /// <summary>
        /// Only stored: this stub draws no group panel, while in Telerik the property shows or
        /// hides the panel where column headers are dragged to group the rows.
        /// </summary>
        public bool ShowGroupPanel { get; set; }

        /// <summary>
        /// Only stored: no footer row is drawn here, unlike Telerik, where footers show each
        /// column's Footer and aggregate results.
        /// </summary>
        public bool ShowColumnFooters { get; set; }

        public bool ShowColumnHeaders
        {
            get { return (_grid.HeadersVisibility & DataGridHeadersVisibility.Column) != 0; }
            set { _grid.HeadersVisibility = value ? _grid.HeadersVisibility | DataGridHeadersVisibility.Column : _grid.HeadersVisibility & ~DataGridHeadersVisibility.Column; }
        }

        public Visibility RowIndicatorVisibility
        {
            get { return (_grid.HeadersVisibility & DataGridHeadersVisibility.Row) != 0 ? Visibility.Visible : Visibility.Collapsed; }
            set { _grid.HeadersVisibility = value == Visibility.Visible ? _grid.HeadersVisibility | DataGridHeadersVisibility.Row : _grid.HeadersVisibility & ~DataGridHeadersVisibility.Row; }
        }

        public bool CanUserInsertRows
        {
            get { return _grid.CanUserAddRows; }
            set { _grid.CanUserAddRows = value; }
        }

        public bool CanUserDeleteRows
        {
            get { return _grid.CanUserDeleteRows; }
            set { _grid.CanUserDeleteRows = value; }
        }

        /// <summary>
        /// Only Single maps to itself, and every other mode becomes DataGrid's Extended. Multiple
        /// therefore acts as Extended here, unlike Telerik, where a plain click in Multiple mode
        /// toggles an item without clearing the others.
        /// </summary>
        public SelectionMode SelectionMode
        {
            get { return _grid.SelectionMode == DataGridSelectionMode.Single ? SelectionMode.Single : SelectionMode.Extended; }
            set { _grid.SelectionMode = value == SelectionMode.Single ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended; }
        }

        public event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public event EventHandler<RowLoadedEventArgs> RowLoaded;

        public event EventHandler<CellEventArgs> CellLoaded;

        /// <summary>The row that shows the item, or null while the item has no row on screen.</summary>
        public GridViewRow GetRowForItem(object item)
        {
            return _grid.ItemContainerGenerator.ContainerFromItem(item) as GridViewRow;
        }

        /// <summary>Applies the descriptors again and redraws the rows.</summary>
        public void Rebind()
        {
            Items.Refresh();
        }

        internal DataGrid Grid => _grid;

        internal void RaiseCellLoaded(GridViewCellBase cell)
        {
            CellLoaded?.Invoke(this, new CellEventArgs(cell));
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            return _grid;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            GenerateColumns();
        }

        private void OnItemsSourceChanged()
        {
            if (IsInitialized)
                GenerateColumns();
            Items.SetSource(ItemsSource as IEnumerable);
        }

        /// <summary>Once the declared columns are in: a column per public property of the item type, when none is declared.</summary>
        private void GenerateColumns()
        {
            if (!AutoGenerateColumns || ItemsSource == null || (Columns.Count > 0 && !_generated))
                return;
            Columns.Clear();
            var type = DataItemCollection.ItemTypeOf(ItemsSource as IEnumerable);
            foreach (var property in type.GetProperties().Where(p => p.GetIndexParameters().Length == 0))
            {
                Columns.Add(new GridViewDataColumn { Header = property.Name, DataMemberBinding = new Binding(property.Name) });
            }
            _generated = true;
        }

        /// <summary>Shows the groups of Items as groups of rows, and the sort on the column headers.</summary>
        private void ShowView()
        {
            _shown.GroupDescriptions.Clear();
            foreach (var descriptor in GroupDescriptors)
            {
                _shown.GroupDescriptions.Add(new PropertyGroupDescription(descriptor is ColumnGroupDescriptor column
                    ? (column.Column as GridViewBoundColumnBase)?.DataMemberBinding?.Path?.Path : ((GroupDescriptor)descriptor).Member));
            }
            foreach (var column in Columns)
            {
                column.SortDirection = SortDescriptors.FirstOrDefault(d => d.Member == column.UniqueName)?.SortDirection;
            }
        }

        /// <summary>A click on a column header sorts Items by that column, the other way round on a second click.</summary>
        private void OnGridSorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
            var column = (GridViewColumn)e.Column;
            if (column.UniqueName == null)
                return;
            var direction = column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            SortDescriptors.SuspendNotifications();
            SortDescriptors.Clear();
            SortDescriptors.Add(new SortDescriptor { Member = column.UniqueName, SortDirection = direction });
            SortDescriptors.ResumeNotifications();
        }

        private void OnGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != _grid)
                return;
            e.Handled = true;
            SelectedItem = _grid.SelectedItem;
            SelectionChanged?.Invoke(this, new SelectionChangeEventArgs(e.RemovedItems.Cast<object>().ToList(), e.AddedItems.Cast<object>().ToList()));
        }

        /// <summary>The DataGrid inside: its rows are GridViewRows.</summary>
        private class GridViewDataGrid : DataGrid
        {
            protected override DependencyObject GetContainerForItemOverride()
            {
                return new GridViewRow();
            }
        }
    }

    public class SelectionChangeEventArgs : EventArgs
    {
        public SelectionChangeEventArgs(IList<object> removedItems, IList<object> addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList<object> AddedItems { get; }

        public IList<object> RemovedItems { get; }
    }

    /// <summary>The grid's columns; a column is also found by its UniqueName.</summary>
    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        private readonly RadGridView _owner;

        internal GridViewColumnCollection(RadGridView owner)
        {
            _owner = owner;
        }

        public GridViewColumn this[string uniqueName] => this.FirstOrDefault(c => c.UniqueName == uniqueName);

        protected override void InsertItem(int index, GridViewColumn item)
        {
            base.InsertItem(index, item);
            item.DataControl = _owner;
            _owner.Grid.Columns.Insert(index, item);
        }

        protected override void RemoveItem(int index)
        {
            _owner.Grid.Columns.Remove(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            _owner.Grid.Columns.Clear();
            base.ClearItems();
        }
    }

    /// <summary>
    /// A column: each cell is a GridViewCell whose content is made from CellTemplate (or, in a
    /// bound column without one, a text of the bound value).
    /// </summary>
    public class GridViewColumn : DataGridTemplateColumn
    {
        private string _uniqueName;
        private ColumnFilterDescriptor _filter;

        public GridViewColumn()
        {
            AggregateFunctions = new AggregateFunctionCollection();
        }

        /// <summary>The name the column is found by; a bound column defaults to its member path.</summary>
        public string UniqueName
        {
            get { return _uniqueName ?? DefaultUniqueName; }
            set { _uniqueName = value; }
        }

        public bool IsVisible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool IsSortable
        {
            get { return CanUserSort; }
            set { CanUserSort = value; }
        }

        /// <summary>
        /// Nothing in this stub reads it and no header gets a filter button, unlike Telerik, where
        /// it shows or hides the column's filtering control.
        /// </summary>
        public bool IsFilterable { get; set; } = true;

        public DataTemplate CellEditTemplate
        {
            get { return CellEditingTemplate; }
            set { CellEditingTemplate = value; }
        }

        /// <summary>
        /// Kept but never drawn, since this stub has no footer row.
        /// </summary>
        public object Footer { get; set; }

        public object Tag { get; set; }

        /// <summary>
        /// The functions are kept but never computed in this stub; Telerik evaluates them over the
        /// shown items for footers and group headers.
        /// </summary>
        public AggregateFunctionCollection AggregateFunctions { get; }

        /// <summary>The filter on the values of this column, kept among the grid's FilterDescriptors while it is set.</summary>
        public IColumnFilterDescriptor ColumnFilterDescriptor => _filter ?? (_filter = new ColumnFilterDescriptor(this));

        internal RadGridView DataControl { get; set; }

        internal virtual string DefaultUniqueName => null;

        public void ClearFilters()
        {
            _filter?.Clear();
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return NewCell(CellTemplate != null ? CellTemplate.LoadContent() : null);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return CellEditingTemplate != null ? NewCell(CellEditingTemplate.LoadContent()) : GenerateElement(cell, dataItem);
        }

        internal GridViewCell NewCell(object content)
        {
            var cell = new GridViewCell(this) { Content = content };
            cell.Loaded += (s, e) => DataControl?.RaiseCellLoaded(cell);
            return cell;
        }
    }

    /// <summary>A column bound to a member of the item through DataMemberBinding.</summary>
    public class GridViewBoundColumnBase : GridViewColumn
    {
        private static readonly DependencyProperty ValueProperty =
            DependencyProperty.RegisterAttached("Value", typeof(object), typeof(GridViewBoundColumnBase));

        private Binding _dataMemberBinding;

        public Binding DataMemberBinding
        {
            get { return _dataMemberBinding; }
            set
            {
                _dataMemberBinding = value;
                NotifyPropertyChanged("DataMemberBinding");
            }
        }

        internal override string DefaultUniqueName => DataMemberBinding?.Path?.Path;

        /// <summary>The value that the cell of the item shows.</summary>
        public object GetValueForItem(object item)
        {
            if (DataMemberBinding == null)
                return null;
            var probe = new DependencyObject();
            BindingOperations.SetBinding(probe, ValueProperty, new Binding
            {
                Path = DataMemberBinding.Path,
                Source = item,
                Converter = DataMemberBinding.Converter,
                ConverterParameter = DataMemberBinding.ConverterParameter,
                Mode = BindingMode.OneTime
            });
            return probe.GetValue(ValueProperty);
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (CellTemplate != null || DataMemberBinding == null)
                return base.GenerateElement(cell, dataItem);
            var text = new TextBlock { Margin = new Thickness(2, 0, 2, 0) };
            text.SetBinding(TextBlock.TextProperty, DataMemberBinding);
            return NewCell(text);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            if (CellEditingTemplate != null || DataMemberBinding == null)
                return base.GenerateEditingElement(cell, dataItem);
            var box = new TextBox();
            box.SetBinding(TextBox.TextProperty, DataMemberBinding);
            return NewCell(box);
        }

        protected override void RefreshCellContent(FrameworkElement element, string propertyName)
        {
            if (propertyName == "DataMemberBinding" && element is DataGridCell cell && !cell.IsEditing)
                cell.Content = GenerateElement(cell, cell.DataContext);
            else
                base.RefreshCellContent(element, propertyName);
        }
    }

    public class GridViewDataColumn : GridViewBoundColumnBase
    {
    }

    /// <summary>A bound column whose editor picks the value from ItemsSource.</summary>
    public class GridViewComboBoxColumn : GridViewBoundColumnBase
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(GridViewComboBoxColumn));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            if (CellEditingTemplate != null || DataMemberBinding == null)
                return base.GenerateEditingElement(cell, dataItem);
            var combo = new ComboBox();
            // A binding set on the column (which is outside the visual tree) is set on each editor instead.
            var source = BindingOperations.GetBindingBase(this, ItemsSourceProperty);
            if (source != null)
                combo.SetBinding(ItemsControl.ItemsSourceProperty, source);
            else
                combo.ItemsSource = ItemsSource;
            combo.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, DataMemberBinding);
            return NewCell(combo);
        }
    }

    /// <summary>Groups the grid's items by the values of a column.</summary>
    public class ColumnGroupDescriptor : GroupDescriptorBase
    {
        public GridViewColumn Column { get; set; }

        internal override object GetKey(object item)
        {
            return (Column as GridViewBoundColumnBase)?.GetValueForItem(item);
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public abstract class GridViewRowItem : DataGridRow
    {
    }

    public class GridViewRow : GridViewRowItem
    {
        /// <summary>The cells of the row that are on screen.</summary>
        public IList<GridViewCellBase> Cells => this.ChildrenOfType<GridViewCellBase>().ToList();
    }

    public abstract class GridViewCellBase : ContentControl
    {
        protected GridViewCellBase(GridViewColumn column)
        {
            Column = column;
        }

        public GridViewColumn Column { get; }

        public GridViewRowItem ParentRow => this.ParentOfType<GridViewRowItem>();
    }

    public class GridViewCell : GridViewCellBase
    {
        public GridViewCell(GridViewColumn column) : base(column)
        {
        }
    }

    public class RowLoadedEventArgs : EventArgs
    {
        public RowLoadedEventArgs(GridViewRowItem row)
        {
            Row = row;
        }

        public GridViewRowItem Row { get; }
    }

    public class CellEventArgs : EventArgs
    {
        public CellEventArgs(GridViewCellBase cell)
        {
            Cell = cell;
        }

        public GridViewCellBase Cell { get; }
    }

    public interface IColumnFilterDescriptor : IFilterDescriptor
    {
        DistinctValuesFilterDescriptor DistinctFilter { get; }

        void SuspendNotifications();

        void ResumeNotifications();
    }

    /// <summary>The values that a column filter lets through.</summary>
    public class DistinctValuesFilterDescriptor
    {
        internal readonly List<object> Values = new List<object>();

        internal event Action Changed;

        public void AddDistinctValue(object value)
        {
            Values.Add(value);
            Changed?.Invoke();
        }

        internal void Clear()
        {
            if (Values.Count == 0)
                return;
            Values.Clear();
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// The filter of one column: an item passes when the column's value for it is one of the
    /// distinct values. While any value is set the filter is among the grid's FilterDescriptors.
    /// </summary>
    internal class ColumnFilterDescriptor : FilterDescriptorBase, IColumnFilterDescriptor
    {
        private int _suspended;

        public ColumnFilterDescriptor(GridViewColumn column)
        {
            Column = column;
            DistinctFilter = new DistinctValuesFilterDescriptor();
            DistinctFilter.Changed += () => { if (_suspended == 0) Apply(); };
        }

        public GridViewColumn Column { get; }

        public DistinctValuesFilterDescriptor DistinctFilter { get; }

        public void SuspendNotifications()
        {
            _suspended++;
        }

        public void ResumeNotifications()
        {
            if (--_suspended == 0)
                Apply();
        }

        internal void Clear()
        {
            DistinctFilter.Clear();
        }

        public bool Passes(object item)
        {
            var value = (Column as GridViewBoundColumnBase)?.GetValueForItem(item);
            return DistinctFilter.Values.Any(v => Equals(v, value));
        }

        protected override System.Linq.Expressions.Expression CreateFilterExpression(System.Linq.Expressions.ParameterExpression parameterExpression)
        {
            return System.Linq.Expressions.Expression.Call(System.Linq.Expressions.Expression.Constant(this), GetType().GetMethod("Passes"),
                System.Linq.Expressions.Expression.Convert(parameterExpression, typeof(object)));
        }

        private void Apply()
        {
            var grid = Column.DataControl;
            if (grid == null)
                return;
            bool listed = grid.FilterDescriptors.Contains(this);
            if (DistinctFilter.Values.Count > 0 && !listed)
                grid.FilterDescriptors.Add(this);
            else if (DistinctFilter.Values.Count == 0 && listed)
                grid.FilterDescriptors.Remove(this);
            else
                grid.Items.Refresh();
        }
    }
}
