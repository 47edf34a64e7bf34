/*
 * Presents several source collections as one read-only list, with their items laid end to end in
 * the given order. Each source's starting position in the combined list is kept in
 * _collectionIndexDictionary. When an observable source raises Add or Remove, items are inserted
 * or removed at that offset plus the source index, and the offsets of all later sources shift by
 * the count. Any other action throws NotSupportedException. EnumerableToTreeModelAdapter exposes a
 * plain sequence as ITreeModel roots that have no children.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using NorveVia.UI.Core;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Log;
using NorveVia.UI.Framework.Log.InterpolatedStringHandlers;
using NorveVia.UI.Framework.Mvvm;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel
{
    public sealed class CollectionsConcatenation<T> : ReadOnlyObservableCollection<T>
    {
        private readonly IEnumerable[] _collections;

        private readonly IDictionary<IEnumerable, int> _collectionIndexDictionary = new
            Dictionary<IEnumerable, int>();

        public CollectionsConcatenation(IEnumerable<IEnumerable> collections)
            : base(new ObservableCollection<T>())
        {
            _collections = collections.ToArray();
            var currentCollectionIndex = 0;
            foreach (var collection in _collections)
            {
                foreach (var item in collection.Cast<T>())
                {
                    Items.Add(item);
                }
                Option.FromReference(collection as INotifyCollectionChanged).Do(notifyCollectionChanged => notifyCollectionChanged.CollectionChanged += OnCollectionChanged);
                _collectionIndexDictionary.Add(collection, currentCollectionIndex);
                // The next source starts after everything added so far; for example, sources of 2
                // and 3 items get offsets 0 and 2.
                currentCollectionIndex = Items.Count;
            }
        }

        private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            var sourceCollectionIndex = _collectionIndexDictionary[(IEnumerable)sender!];
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in notifyCollectionChangedEventArgs.NewItems!.Cast<T>())
                    {
                        // Each new item goes one slot after the previous one, so a run of added
                        // items keeps its order.
                        Items.Insert(sourceCollectionIndex + notifyCollectionChangedEventArgs.NewStartingIndex, item);
                        sourceCollectionIndex++;
                    }

                    // Only sources listed after the sender move; with offsets 0 and 2, adding one
                    // item to the first source raises the second source's offset to 3.
                    foreach (var nextCollection in _collections
                                 .SkipWhile(collection => collection != sender)
                                 .Skip(1))
                    {
                        _collectionIndexDictionary[nextCollection] += notifyCollectionChangedEventArgs.NewItems.Count;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (var i = 0; i < notifyCollectionChangedEventArgs.OldItems!.Count; i++)
                    {
                        // The same position is removed repeatedly because each removal shifts the
                        // next item into it.
                        Items.RemoveAt(sourceCollectionIndex + notifyCollectionChangedEventArgs.OldStartingIndex);
                    }
                    foreach (var nextCollection in _collections
                                 .SkipWhile(collection => collection != sender)
                                 .Skip(1))
                    {
                        _collectionIndexDictionary[nextCollection] -= notifyCollectionChangedEventArgs.OldItems.Count;
                    }
                    break;
                default:
                    throw new System.NotSupportedException();
            }
        }
    }

    public class EnumerableToTreeModelAdapter : BaseViewModel, ITreeModel
    {
        public EnumerableToTreeModelAdapter(IEnumerable roots)
        {
            Guard.ArgumentIsNotNull(roots, nameof(roots));
            Roots = roots;
        }

        public IEnumerable Roots { get; }

        /// <summary>
        /// Always empty, so every root is a leaf unless a subclass overrides this.
        /// </summary>
        public virtual IEnumerable GetChildren(object? parent) => Enumerable.Empty<object>();
    }
}
