// Stand-in for the maker's framework: an ObservableCollection whose bulk operations raise one
// change notification each (one Add or Remove carrying all items, or one Reset).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace NorveVia.UI.Core.Collections
{
    public class BulkObservableCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            Insert(Count, items);
        }

        public void Insert(int index, IEnumerable<T> items)
        {
            CheckReentrancy();
            var inserted = items.ToList();
            if (inserted.Count == 0)
            {
                return;
            }

            for (var i = 0; i < inserted.Count; i++)
            {
                Items.Insert(index + i, inserted[i]);
            }

            RaiseChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, inserted, index));
        }

        /// <summary>Removes count items from index and returns them.</summary>
        public IEnumerable<T> Remove(int index, int count)
        {
            CheckReentrancy();
            var removed = Items.Skip(index).Take(count).ToList();
            for (var i = 0; i < removed.Count; i++)
            {
                Items.RemoveAt(index);
            }

            if (removed.Count != 0)
            {
                RaiseChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed, index));
            }

            return removed;
        }

        /// <summary>Replaces the whole content.</summary>
        public void Reset(IEnumerable<T> items)
        {
            CheckReentrancy();
            var newItems = items.ToList();
            Items.Clear();
            foreach (var item in newItems)
            {
                Items.Add(item);
            }

            RaiseChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void RaiseChanged(NotifyCollectionChangedEventArgs args)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(args);
        }
    }
}
