using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Utilities
{
    /// <summary>
    /// Adds the items of a query result to a bound collection in place, so its bindings keep the
    /// same instance.
    /// </summary>
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
                collection.Add(item);
        }
    }
}
