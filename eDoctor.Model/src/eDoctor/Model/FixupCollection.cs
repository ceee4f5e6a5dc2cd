/*
 * An ObservableCollection that ignores duplicate inserts and turns Clear into individual removals,
 * so CollectionChanged handlers that fix up back-references see each removed item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace eDoctor.Model
{
    public class FixupCollection<T> : ObservableCollection<T>
    {
        protected override void ClearItems()
        {
            // The items are copied first because removing while enumerating the collection would
            // throw. The base Clear raises Reset with no OldItems, which is why items are removed
            // one at a time.
            new List<T>(this).ForEach(t => base.Remove(t));
        }

        protected override void InsertItem(int index, T item)
        {
            // Do nothing if the item already exists on the collection
            if (!this.Contains(item))
            {
                base.InsertItem(index, item);
            }
        }
    }
}
