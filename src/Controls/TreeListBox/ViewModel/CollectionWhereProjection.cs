/*
 * Keeps a read-only list of just those source items that pass a predicate, in source order, and
 * updates it as the source changes and as item properties change. Two structures back it.
 * _itemIndexDictionary maps each tracked source item to its source index, and _projectedIndexList
 * holds, in ascending order, the source index of each filtered item, so entry i belongs to
 * Items[i]. Source Add, Remove and Reset, item PropertyChanged events and the Refresh methods keep
 * both structures and Items in step. While an Application exists, these calls must run on its UI
 * thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core;
using NorveVia.UI.Core;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Log;
using NorveVia.UI.Framework.Log.InterpolatedStringHandlers;
using System.Windows.Threading;
using System.Windows;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel
{
    public sealed class CollectionWhereProjection<T> : ReadOnlyObservableCollection<T>
        where T : class
    {
        private readonly PropertyChangedEventHandler _itemPropertyChangedHandler;
        private readonly IEnumerable _collection;
        private readonly Predicate<T> _predicate;

        /// <summary>
        /// Kept sorted ascending; a binary search on it gives an item's position in Items, or, when
        /// the item is absent, the position where it would go.
        /// </summary>
        private readonly List<int> _projectedIndexList = new();
        private readonly int _id = Utils.GetNextId();
        /// <summary>
        /// Keyed with IdentityEqualityComparer; adding an item that is already a key makes
        /// Dictionary.Add throw.
        /// </summary>
        private readonly IDictionary<object, int> _itemIndexDictionary = new Dictionary<object, int>(new IdentityEqualityComparer());
        /// <summary>
        /// When empty, any property change on an item re-evaluates the predicate; otherwise only
        /// changes to the named properties do.
        /// </summary>
        private readonly IEnumerable<string> _predicatePropertyNames;

        public CollectionWhereProjection(ICollection collection, Predicate<T> predicate)
            : this(collection, predicate, Enumerable.Empty<string>())
        {
            Utils.Tracer.TraceInformation($"CollectionWhereProjection .ctor. source collection has {collection.Count} items. ID={_id}");
        }

        public CollectionWhereProjection(IEnumerable collection, Predicate<T> predicate, IEnumerable<string> predicatePropertyNames)
            : base(new ObservableCollection<T>())
        {
            Guard.ArgumentIsNotNull(collection, nameof(collection));
            Guard.ArgumentIsNotNull(predicate, nameof(predicate));
            Guard.ArgumentIsNotNull(predicatePropertyNames, nameof(predicatePropertyNames));

            _itemPropertyChangedHandler = OnItemPropertyChanged;

            _collection = collection;
            _predicate = predicate;
            _predicatePropertyNames = predicatePropertyNames;
            // The initial fill takes the same path as a source Add at index 0, which also
            // subscribes to each item's PropertyChanged.
            OnItemsAdded(_collection);
            if (_collection is INotifyCollectionChanged notifyCollectionChanged)
            {
                notifyCollectionChanged.CollectionChanged += OnObservableCollectionChanged;
            }
        }

        /// <summary>
        /// Re-evaluates the predicate for every source item, adding each item to the filtered list
        /// or removing it as its result has changed.
        /// </summary>
        public void Refresh()
        {
            VerifyAccess();   
            foreach (var item in _collection)
            {
                OnItemPropertyChanged(item);
            }
        }

        public void Refresh(T item)
        {
            Guard.ArgumentIsNotNull(item, nameof(item));
            VerifyAccess();
            OnItemPropertyChanged(item);
        }

        /// <summary>
        /// Removes the handler from the source and from every item now in it; after this the list
        /// no longer updates. The items come from the source's present contents, not from the index
        /// map.
        /// </summary>
        public void DetachFromSourceCollection()
        {
            if (_collection is INotifyCollectionChanged notifyCollectionChanged)
            {
                notifyCollectionChanged.CollectionChanged -= OnObservableCollectionChanged;
            }

            if (_collection is not null)
            {
                foreach (var item in _collection.OfType<INotifyPropertyChanged>())
                {
                    item.PropertyChanged -= _itemPropertyChangedHandler;
                }
            }
        }

        private void OnObservableCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            VerifyAccess();
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    OnItemsAdded(e.NewItems!.Cast<T>().ToArray(), e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    OnItemsRemoved(e.OldItems!, e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Everything is rebuilt from the current contents of the source, after the
                    // handlers on the old items are removed.
                    foreach (var item in _itemIndexDictionary.Keys.OfType<INotifyPropertyChanged>())
                    {
                        item.PropertyChanged -= _itemPropertyChangedHandler;
                    }
                    // OnItemsAdded expects the index structures to describe only the items before
                    // the insertion point, so all three are emptied first.
                    _projectedIndexList.Clear();
                    _itemIndexDictionary.Clear();
                    Items.Clear();
                    OnItemsAdded(_collection);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        private void OnItemsAdded(IEnumerable newItems, int newStartingIndex = 0)
        {
            // Reuses the argument when it already is an ICollection<T>; otherwise it is copied
            // once so its Count is known.
            var castedNewItems = newItems as ICollection<T> ?? newItems.Cast<T>().ToArray();
            OnItemsAdded(castedNewItems, newStartingIndex);
        }

        private void OnItemsAdded(ICollection<T> newItems, int newStartingIndex = 0)
        {
            var addItemsCount = newItems.Count;

            var itemsToBeUpdated = new List<object>();
            // Every tracked item at or after the insertion index moves up by the number added;
            // keys are gathered first because the dictionary cannot be changed while it is
            // enumerated.
            foreach (var kv in _itemIndexDictionary)
            {
                if (!(kv.Value < newStartingIndex))
                    itemsToBeUpdated.Add(kv.Key);
            }
            foreach (var itemToBeUpdated in itemsToBeUpdated)
            {
                _itemIndexDictionary[itemToBeUpdated] += addItemsCount;
            }

            // The first filtered entry at or after newStartingIndex marks where passing new items
            // go; for a negative result, its bitwise complement gives that position.
            var insertProjectedIndex = _projectedIndexList.BinarySearch(newStartingIndex);
            if (insertProjectedIndex < 0)
            {
                insertProjectedIndex = ~insertProjectedIndex;
            }
            var index = newStartingIndex;
            foreach (var newItem in newItems)
            {
                if (_predicate(newItem))
                {
                    // New items get consecutive source indexes from newStartingIndex, and passing
                    // ones are placed one after another, so both lists stay sorted.
                    _projectedIndexList.Insert(insertProjectedIndex, index);
                    Items.Insert(insertProjectedIndex, newItem);
                    insertProjectedIndex++;
                }
                if (newItem is INotifyPropertyChanged notifyPropertyChanged)
                {
                    notifyPropertyChanged.PropertyChanged += _itemPropertyChangedHandler;
                }
                _itemIndexDictionary.Add(newItem, index);
                index++;
            }
            // Filtered entries after the inserted ones belong to source items that moved up.
            // Example: with filtered indexes [1, 4], adding 2 items at 3, of which only the first
            // passes, gives [1, 3, 6].
            for (; insertProjectedIndex < _projectedIndexList.Count; insertProjectedIndex++)
            {
                _projectedIndexList[insertProjectedIndex] += addItemsCount;
            }
        }

        private void OnItemsRemoved(IList oldItems, int oldStartingIndex)
        {
            // Finds the first filtered entry at or after the first removed source index; removed
            // items that passed the predicate sit from there, one after another.
            var projectedIndex = _projectedIndexList.BinarySearch(oldStartingIndex);
            if (projectedIndex < 0)
            {
                projectedIndex = ~projectedIndex;
            }

            for (var i = 0; i < oldItems.Count; i++)
            {
                var oldItem = (T)oldItems[i]!;
                _itemIndexDictionary.Remove(oldItem);
                if (oldItem is INotifyPropertyChanged notifyPropertyChanged)
                {
                    notifyPropertyChanged.PropertyChanged -= _itemPropertyChangedHandler;
                }

                // Each removal shifts the next entries down, so the same position is checked each
                // time, against old source index oldStartingIndex + i.
                if (projectedIndex < _projectedIndexList.Count && _projectedIndexList[projectedIndex] == oldStartingIndex + i)
                {

                    _projectedIndexList.RemoveAt(projectedIndex);
                    Items.RemoveAt(projectedIndex);
                }
            }
            // Filtered entries left after the removed run belong to later source items, which
            // moved down by the removed count.
            for (var i = projectedIndex; i < _projectedIndexList.Count; i++)
            {
                _projectedIndexList[i] -= oldItems.Count;
            }

            // The removed items were already dropped from the map, so every key above
            // oldStartingIndex belongs to a later item.
            var itemsToBeUpdated = _itemIndexDictionary.Where(kv => kv.Value > oldStartingIndex).ToArray();
            foreach (var itemToBeUpdated in itemsToBeUpdated)
            {
                _itemIndexDictionary[itemToBeUpdated.Key] -= oldItems.Count;
            }
        }

        private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            VerifyAccess();
            // With no property names given, any change, including one with a null or empty name,
            // triggers a re-check.
            if (!_predicatePropertyNames.Any() ||
                _predicatePropertyNames.Any(propertyName => propertyName == propertyChangedEventArgs.PropertyName))
            {
                OnItemPropertyChanged(sender);
            }
        }

        private void OnItemPropertyChanged(object? sender)
        {
           // Items this projection does not track, such as ones already removed from the source,
           // are ignored.
           if(!_itemIndexDictionary.TryGetValue(sender!, out var index))
           {
               return;
           }

            var projectedIndex = _projectedIndexList.BinarySearch(index);
            var state = _predicate((T)sender!);
            // The binary search result shows whether the item is shown now; it is inserted at the
            // complement position when it starts to pass, removed when it stops passing, and left
            // alone when its state is unchanged.
            if (projectedIndex < 0 & state)
            {
                projectedIndex = ~projectedIndex;
                _projectedIndexList.Insert(projectedIndex, index);
                Items.Insert(projectedIndex, (T)sender!);
            }
            else if (projectedIndex >= 0 && !state)
            {
                _projectedIndexList.RemoveAt(projectedIndex);
                Items.RemoveAt(projectedIndex);
            }
        }

        /// <summary>
        /// Throws when called off the application's dispatcher thread; without a current
        /// Application, no check is made.
        /// </summary>
        private static void VerifyAccess()
        {
            Application.Current?.VerifyAccess();
        }
    }
}
