/*
 * Mirrors a source tree model as a tree of ObservableCollection copies, one per node, which change
 * only through Insert and RemoveAt and so raise only Add and Remove notifications. Register walks
 * the source depth-first from a private sentinel root, copying each node's children and
 * subscribing to every child collection that raises CollectionChanged. OnCollectionChanged finds
 * the copy for the changed collection in _projectionDictionary and replays the change on it,
 * registering added subtrees and unregistering removed ones. Roots and GetChildren read only the
 * copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using NorveVia.UI.Core;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Mvvm;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel
{
    public sealed class TreeModelProjectionWithAddRemoveNotificationsOnly : BaseViewModel, ITreeModel, ITreeModelProjection
    {
        /// <summary>
        /// The whole projection is built here, so GetChildren answers for every node right after
        /// construction.
        /// </summary>
        public TreeModelProjectionWithAddRemoveNotificationsOnly(ITreeModel treeModel)
        {
            Guard.ArgumentIsNotNull(treeModel, "treeModel");
            // One delegate instance serves every += in Register and every -= in Unregister.
            _collectionChangedHandler = OnCollectionChanged;
            SourceTreeModel = treeModel;
            Register(_root);
        }

        public IEnumerable Roots
        {
            get
            {
                var value = GetChildren(_root);
                Guard.ArgumentIsNotNull(value, "value");
                return value;
            }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when parent was never registered or
        /// was removed with its subtree.
        /// </summary>
        public IEnumerable GetChildren(object parent)
        {
            Guard.ArgumentIsNotNull(parent, "parent");
            var children = _childrenDictionary[parent];
            Guard.ArgumentIsNotNull(children, "children");
            return children;
        }

        public ITreeModel SourceTreeModel { get; private set; }

        /// <summary>
        /// Passing false detaches every handler but keeps _childrenDictionary, so Roots and
        /// GetChildren go on returning the last projected state, which no longer changes.
        /// </summary>
        public void DetachFromSourceTreeModel()
        {
            Unregister(_root, false);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            var projection = _projectionDictionary[sender as INotifyCollectionChanged];
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddItems(projection, notifyCollectionChangedEventArgs);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveItems(projection, notifyCollectionChangedEventArgs);
                    break;
                // Moved items keep their subtrees, so they are taken out and put back without
                // Register or Unregister. Example: moving a from 0 to 2 in [a, b, c] does
                // RemoveAt(0), giving [b, c], then Insert(2, a), giving [b, c, a].
                case NotifyCollectionChangedAction.Move:
                    for (var i = 0; i < notifyCollectionChangedEventArgs.OldItems.Count; i++)
                    {
                        projection.RemoveAt(notifyCollectionChangedEventArgs.OldStartingIndex);
                    }

                    foreach (var pair in notifyCollectionChangedEventArgs.NewItems
                        .Cast<object>()
                        .Zip(
                            Enumerable.Range(notifyCollectionChangedEventArgs.NewStartingIndex, notifyCollectionChangedEventArgs.NewItems.Count),
                            (item, index) => new { item, index }))
                    {
                        projection.Insert(pair.index, pair.item);
                    }

                    break;
                // Old items are removed from the front with their subtrees unregistered, then all
                // current source items are registered and inserted; the range only numbers them 0,
                // 1, 2, and Zip stops at the end of the sender.
                case NotifyCollectionChangedAction.Reset:
                    while (projection.Count != 0)
                    {
                        var item = projection[0];
                        projection.RemoveAt(0);
                        Unregister(item, true);
                    }

                    foreach (var pair in ((IEnumerable)sender)
                        .Cast<object>()
                        .Zip(
                            Enumerable.Range(0, Int32.MaxValue),
                            (item, index) => new { item, index }))
                    {
                        Register(pair.item);
                        projection.Insert(pair.index, pair.item);
                    }

                    break;
                // Handled as a removal at OldStartingIndex followed by an insertion at
                // NewStartingIndex.
                case NotifyCollectionChangedAction.Replace:
                    RemoveItems(projection, notifyCollectionChangedEventArgs);
                    AddItems(projection, notifyCollectionChangedEventArgs);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Each item is registered before it is inserted, so its children can already be looked up
        /// when the insertion is announced.
        /// </summary>
        private void AddItems(ObservableCollection<object> projection, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            foreach (var pair in notifyCollectionChangedEventArgs.NewItems
                .Cast<object>()
                .Zip(
                    Enumerable.Range(notifyCollectionChangedEventArgs.NewStartingIndex, notifyCollectionChangedEventArgs.NewItems.Count),
                    (item, index) => new { item, index }))
            {
                Register(pair.item);
                projection.Insert(pair.index, pair.item);
            }
        }

        /// <summary>
        /// The same index is read each time because every RemoveAt shifts later items down: with
        /// OldStartingIndex 1 and two old items in [a, b, c, d], b and then c are removed.
        /// </summary>
        private void RemoveItems(ObservableCollection<object> projection, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            for (var i = 0; i < notifyCollectionChangedEventArgs.OldItems.Count; i++)
            {
                var item = projection[notifyCollectionChangedEventArgs.OldStartingIndex];
                projection.RemoveAt(notifyCollectionChangedEventArgs.OldStartingIndex);
                Unregister(item, true);
            }
        }

        private void Register(object item)
        {
            var children = GetSourceTreeModelChildren(item);
            var projection = new ObservableCollection<object>(children.Cast<object>());
            // Keys are compared by identity, so this throws only when the very same object is
            // registered again, such as one node sitting twice in the source tree.
            if (_childrenDictionary.ContainsKey(item))
            {
                throw new ArgumentException($"An item with the same key has already been added. Key='{item}' ({item?.GetType().Name})");
            }

            _childrenDictionary.Add(item, projection);
            var notifyCollectionChanged = children as INotifyCollectionChanged;
            if (notifyCollectionChanged != null)
            {
                notifyCollectionChanged.CollectionChanged += _collectionChangedHandler;
                _projectionDictionary.Add(notifyCollectionChanged, projection);
            }

            foreach (var child in projection)
            {
                Register(child);
            }
        }

        /// <summary>
        /// Walks the stored copy rather than the source, which may already have changed;
        /// unsubscribing relies on the source returning the same collection instance for the item
        /// as in Register.
        /// </summary>
        private void Unregister(object item, bool cleanChildrenDictionary = true)
        {
            var projection = _childrenDictionary[item];
            if (cleanChildrenDictionary)
            {
                _childrenDictionary.Remove(item);
            }

            IEnumerable children = GetSourceTreeModelChildren(item);
            if (children is INotifyCollectionChanged notifyCollectionChanged)
            {
                notifyCollectionChanged.CollectionChanged -= _collectionChangedHandler;
                _projectionDictionary.Remove(notifyCollectionChanged);
            }

            foreach (var child in projection)
            {
                Unregister(child, cleanChildrenDictionary);
            }
        }

        private IEnumerable GetSourceTreeModelChildren(object parent)
        {
            // The sentinel root has no source node, so its children are the source roots.
            return parent == _root ? SourceTreeModel.Roots : SourceTreeModel.GetChildren(parent);
        }

        private readonly NotifyCollectionChangedEventHandler _collectionChangedHandler;
        private readonly object _root = new object();
        /// <summary>
        /// Maps each registered node, including the sentinel, by identity to its projected
        /// children.
        /// </summary>
        private readonly IDictionary<object, ObservableCollection<object>> _childrenDictionary = new Dictionary<object, ObservableCollection<object>>(new IdentityEqualityComparer());
        /// <summary>
        /// Maps each watched source collection to the copy it updates.
        /// </summary>
        private readonly IDictionary<INotifyCollectionChanged, ObservableCollection<object>> _projectionDictionary = new Dictionary<INotifyCollectionChanged, ObservableCollection<object>>();
    }
}
