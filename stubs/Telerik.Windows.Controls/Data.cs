// Stand-in for Telerik UI for WPF (not served by any registry): the data layer of RadGridView.
// DataItemCollection is the view over the grid's ItemsSource: it keeps the items that pass every
// filter descriptor, orders them by the sort descriptors and, when there are group descriptors,
// builds QueryableCollectionViewGroups (nested one level per descriptor) with the results of the
// columns' aggregate functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Data
{
    /// <summary>An observable collection that can hold back its change notices and send one reset instead.</summary>
    public class ObservableItemCollection<T> : ObservableCollection<T>
    {
        private int _suspended;

        public void SuspendNotifications()
        {
            _suspended++;
        }

        public void ResumeNotifications()
        {
            _suspended = Math.Max(0, _suspended - 1);
            if (_suspended == 0)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_suspended == 0)
                base.OnCollectionChanged(e);
        }
    }

    public class FilterDescriptorCollection : ObservableItemCollection<IFilterDescriptor>
    {
    }

    public class SortDescriptorCollection : ObservableItemCollection<SortDescriptor>
    {
    }

    public class GroupDescriptorCollection : ObservableItemCollection<GroupDescriptorBase>
    {
    }

    public class SortDescriptor
    {
        public string Member { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }

    public abstract class GroupDescriptorBase
    {
        public ListSortDirection? SortDirection { get; set; }

        internal abstract object GetKey(object item);
    }

    /// <summary>Groups the items by the value of Member.</summary>
    public class GroupDescriptor : GroupDescriptorBase
    {
        public string Member { get; set; }

        internal override object GetKey(object item)
        {
            return DataItemCollection.ValueOf(item, Member);
        }
    }

    public interface IFilterDescriptor
    {
        /// <summary>A test of the item that <paramref name="instance"/> stands for.</summary>
        Expression CreateFilterExpression(Expression instance);
    }

    public abstract class FilterDescriptorBase : IFilterDescriptor
    {
        public Expression CreateFilterExpression(Expression instance)
        {
            return CreateFilterExpression((ParameterExpression)instance);
        }

        protected abstract Expression CreateFilterExpression(ParameterExpression parameterExpression);
    }

    /// <summary>
    /// Telerik's FilterOperator also has operators such as IsNotEqualTo, IsLessThan, IsGreaterThan,
    /// Contains and EndsWith. This stub has only these two, so Matches treats every operator other
    /// than StartsWith as equality.
    /// </summary>
    public enum FilterOperator
    {
        IsEqualTo,
        StartsWith
    }

    /// <summary>Keeps the items whose Member compares to Value by Operator (text without regard to case).</summary>
    public class FilterDescriptor : FilterDescriptorBase
    {
        public FilterDescriptor()
        {
        }

        public FilterDescriptor(string member, FilterOperator filterOperator, object filterValue)
        {
            Member = member;
            Operator = filterOperator;
            Value = filterValue;
        }

        public string Member { get; set; }

        public FilterOperator Operator { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// Telerik's FilterDescriptor has an IsCaseSensitive property that can make its text tests
        /// case-sensitive. This stub has no such property, so text always compares without regard
        /// to case.
        /// </summary>
        protected override Expression CreateFilterExpression(ParameterExpression parameterExpression)
        {
            Expression member = parameterExpression;
            foreach (var name in Member.Split('.'))
            {
                member = Expression.PropertyOrField(member, name);
            }
            return Expression.Call(typeof(FilterDescriptor).GetMethod(nameof(Matches), BindingFlags.NonPublic | BindingFlags.Static),
                Expression.Constant(Operator), Expression.Convert(member, typeof(object)), Expression.Constant(Value, typeof(object)));
        }

        private static bool Matches(FilterOperator filterOperator, object value, object filterValue)
        {
            if (filterOperator == FilterOperator.StartsWith)
                return value != null && filterValue != null
                    && value.ToString().StartsWith(filterValue.ToString(), StringComparison.CurrentCultureIgnoreCase);
            if (value == null || filterValue == null)
                return value == filterValue;
            if (value is string text)
                return string.Equals(text, filterValue.ToString(), StringComparison.CurrentCultureIgnoreCase);
            return Equals(value, Convert.ChangeType(filterValue, value.GetType()));
        }
    }

    /// <summary>Keeps the items for which FilteringExpression is true.</summary>
    public class FilterDescriptor<T> : FilterDescriptorBase
    {
        public Expression<Func<T, bool>> FilteringExpression { get; set; }

        protected override Expression CreateFilterExpression(ParameterExpression parameterExpression)
        {
            Expression item = parameterExpression.Type == typeof(T) ? (Expression)parameterExpression : Expression.Convert(parameterExpression, typeof(T));
            return Expression.Invoke(FilteringExpression, item);
        }
    }

    public class AggregateFunctionCollection : Collection<AggregateFunction>
    {
    }

    public abstract class AggregateFunction
    {
        public string Caption { get; set; }

        public string FunctionName { get; set; }

        public string ResultFormatString { get; set; }

        internal abstract object Calculate(IEnumerable<object> items);
    }

    /// <summary>Counts the items through the Count extension method of ExtensionMethodsType.</summary>
    public class CountFunction : AggregateFunction
    {
        protected virtual Type ExtensionMethodsType => typeof(Enumerable);

        internal override object Calculate(IEnumerable<object> items)
        {
            var count = ExtensionMethodsType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .First(m => m.Name == "Count" && m.IsGenericMethodDefinition && m.GetParameters().Length == 1);
            return count.MakeGenericMethod(typeof(object)).Invoke(null, new object[] { items });
        }
    }

    /// <summary>Adds up SourceField over the items, in the type of that member.</summary>
    public class SumFunction : AggregateFunction
    {
        public string SourceField { get; set; }

        internal override object Calculate(IEnumerable<object> items)
        {
            var values = items.Select(i => DataItemCollection.ValueOf(i, SourceField)).Where(v => v != null).ToList();
            decimal sum = values.Sum(v => Convert.ToDecimal(v));
            return values.Count == 0 ? (object)sum : Convert.ChangeType(sum, values[0].GetType());
        }
    }

    public class AggregateResult
    {
        internal AggregateResult(AggregateFunction function, object value)
        {
            Caption = function.Caption;
            FunctionName = function.FunctionName;
            Value = value;
            FormattedValue = string.Format(function.ResultFormatString ?? "{0}", value);
        }

        public string Caption { get; }

        public string FunctionName { get; }

        public object Value { get; }

        public object FormattedValue { get; }
    }

    public class AggregateResultCollection : Collection<AggregateResult>
    {
    }

    public interface IGroup
    {
        object Key { get; }

        IGroup ParentGroup { get; }

        bool HasSubgroups { get; }

        ReadOnlyCollection<object> Items { get; }
    }

    /// <summary>One group of the grid's items: its subgroups, or its items on the last level.</summary>
    public class QueryableCollectionViewGroup : IGroup
    {
        internal readonly List<object> Members = new List<object>();

        internal QueryableCollectionViewGroup(object key, IGroup parent, AggregateResultCollection aggregateResults)
        {
            Key = key;
            ParentGroup = parent;
            Items = new ReadOnlyCollection<object>(Members);
            AggregateResults = aggregateResults;
        }

        public object Key { get; }

        public object Name => Key;

        public IGroup ParentGroup { get; }

        public bool HasSubgroups => Items.Count > 0 && Items[0] is QueryableCollectionViewGroup;

        public IEnumerable<IGroup> Subgroups => Items.OfType<IGroup>();

        public ReadOnlyCollection<object> Items { get; }

        public AggregateResultCollection AggregateResults { get; }
    }

    /// <summary>The items of a RadGridView as it shows them.</summary>
    public class DataItemCollection : IList, INotifyCollectionChanged
    {
        private readonly RadGridView _owner;
        private readonly FilterDescriptorCollection _filters;
        private readonly SortDescriptorCollection _sorts;
        private readonly GroupDescriptorCollection _groups;
        private IEnumerable _source;
        private List<object> _items = new List<object>();

        internal DataItemCollection(RadGridView owner, FilterDescriptorCollection filters, SortDescriptorCollection sorts, GroupDescriptorCollection groups)
        {
            _owner = owner;
            _filters = filters;
            _sorts = sorts;
            _groups = groups;
            _filters.CollectionChanged += (s, e) => Refresh();
            _sorts.CollectionChanged += (s, e) => Refresh();
            _groups.CollectionChanged += (s, e) => Refresh();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        internal event Action Refreshed;

        /// <summary>The top-level groups, or null while the items are not grouped.</summary>
        public ReadOnlyCollection<object> Groups { get; private set; }

        public int Count => _items.Count;

        public object this[int index]
        {
            get { return _items[index]; }
            set { throw new NotSupportedException(); }
        }

        bool IList.IsReadOnly => true;

        bool IList.IsFixedSize => true;

        object ICollection.SyncRoot => this;

        bool ICollection.IsSynchronized => false;

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public bool Contains(object value)
        {
            return _items.Contains(value);
        }

        public int IndexOf(object value)
        {
            return _items.IndexOf(value);
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }

        int IList.Add(object value) => throw new NotSupportedException();

        void IList.Clear() => throw new NotSupportedException();

        void IList.Insert(int index, object value) => throw new NotSupportedException();

        void IList.Remove(object value) => throw new NotSupportedException();

        void IList.RemoveAt(int index) => throw new NotSupportedException();

        /// <summary>The type of the items of a sequence: its element type, else the type of its first item.</summary>
        internal static Type ItemTypeOf(IEnumerable source)
        {
            var sequence = source is ICollectionView view ? view.SourceCollection : source;
            if (sequence == null)
                return typeof(object);
            var generic = sequence.GetType().GetInterfaces().Concat(new[] { sequence.GetType() })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (generic != null && generic.GetGenericArguments()[0] != typeof(object))
                return generic.GetGenericArguments()[0];
            return sequence.Cast<object>().FirstOrDefault()?.GetType() ?? typeof(object);
        }

        internal void SetSource(IEnumerable source)
        {
            if (_source is INotifyCollectionChanged old)
                old.CollectionChanged -= OnSourceChanged;
            _source = source;
            if (_source is INotifyCollectionChanged changing)
                changing.CollectionChanged += OnSourceChanged;
            Refresh();
        }

        /// <summary>Reads the source again through the filter, sort and group descriptors.</summary>
        internal void Refresh()
        {
            IEnumerable<object> items = _source == null ? new object[0] : _source.Cast<object>().ToList();
            if (_filters.Count > 0 && items.Any())
            {
                var type = ItemTypeOf(_source);
                var item = Expression.Parameter(typeof(object));
                var typed = Expression.Parameter(type);
                var test = _filters.Select(f => f.CreateFilterExpression(typed)).Aggregate(Expression.AndAlso);
                var passes = Expression.Lambda<Func<object, bool>>(
                    Expression.Block(new[] { typed }, Expression.Assign(typed, Expression.Convert(item, type)), test), item).Compile();
                items = items.Where(passes);
            }
            foreach (var sort in _sorts.Reverse())
            {
                items = sort.SortDirection == ListSortDirection.Ascending
                    ? items.OrderBy(i => ValueOf(i, sort.Member), KeyComparer.Instance)
                    : items.OrderByDescending(i => ValueOf(i, sort.Member), KeyComparer.Instance);
            }
            var leaves = new List<object>();
            Groups = _groups.Count == 0 ? null : new ReadOnlyCollection<object>(Group(items.ToList(), 0, null, leaves));
            _items = _groups.Count == 0 ? items.ToList() : leaves;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            Refreshed?.Invoke();
        }

        private List<object> Group(List<object> items, int level, IGroup parent, List<object> leaves)
        {
            var descriptor = _groups[level];
            IEnumerable<IGrouping<object, object>> keyed = items.GroupBy(descriptor.GetKey);
            if (descriptor.SortDirection == ListSortDirection.Ascending)
                keyed = keyed.OrderBy(g => g.Key, KeyComparer.Instance);
            else if (descriptor.SortDirection == ListSortDirection.Descending)
                keyed = keyed.OrderByDescending(g => g.Key, KeyComparer.Instance);
            var result = new List<object>();
            foreach (var keyGroup in keyed)
            {
                var members = keyGroup.ToList();
                var aggregates = new AggregateResultCollection();
                foreach (var function in _owner.Columns.SelectMany(c => c.AggregateFunctions))
                {
                    aggregates.Add(new AggregateResult(function, function.Calculate(members)));
                }
                var group = new QueryableCollectionViewGroup(keyGroup.Key, parent, aggregates);
                if (level + 1 < _groups.Count)
                {
                    group.Members.AddRange(Group(members, level + 1, group, leaves));
                }
                else
                {
                    group.Members.AddRange(members);
                    leaves.AddRange(members);
                }
                result.Add(group);
            }
            return result;
        }

        internal static object ValueOf(object item, string path)
        {
            foreach (var name in path.Split('.'))
            {
                if (item == null)
                    return null;
                var type = item.GetType();
                item = type.GetProperty(name)?.GetValue(item) ?? type.GetField(name)?.GetValue(item);
            }
            return item;
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        /// <summary>Orders keys by their own comparison, or by their text when they have none.</summary>
        private class KeyComparer : IComparer<object>
        {
            public static readonly KeyComparer Instance = new KeyComparer();

            public int Compare(object x, object y)
            {
                if (x is IComparable comparable && x.GetType() == y?.GetType())
                    return comparable.CompareTo(y);
                return string.Compare(x?.ToString(), y?.ToString(), StringComparison.CurrentCulture);
            }
        }
    }
}
