/*
 * Mirrors a source ITreeModel as a tree of TreeItem wrappers whose child lists are filled lazily,
 * so a node's children exist in the projection only while it is expanded. Registering an item
 * gives it an empty child list and listens for its IsExpanded changes. Expanding fills that list
 * from the source and, if the source collection notifies, subscribes to it; collapsing first
 * unregisters and disposes the children recursively, then unsubscribes. Source collection events
 * are routed back to their parent through a reverse map and applied as inserts, removals or a
 * reset that keeps existing wrappers. Both maps compare keys by reference.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using NorveVia.UI.Core;
    using NorveVia.UI.Core.Collections;
    using NorveVia.UI.Framework.Guards;
    using NorveVia.UI.Framework.Mvvm;
    using ViewModel;

    public sealed class TreeItemProjection : BaseViewModel, ITreeModel, ITreeModelProjection
    {
        #region private fields

        private readonly PropertyChangedEventHandler _treeItemPropertyChangedHandler;
        private readonly NotifyCollectionChangedEventHandler _collectionChangedHandler;
        private readonly TreeItem _root = new TreeItem();
        /// <summary>
        /// One entry per registered TreeItem, including the hidden root; the list stays empty while
        /// the item is collapsed.
        /// </summary>
        private readonly IDictionary<TreeItem, BulkObservableCollection<TreeItem>> _childrenDictionary =
            new Dictionary<TreeItem, BulkObservableCollection<TreeItem>>(new IdentityEqualityComparer());
        /// <summary>
        /// Maps each subscribed source child collection back to the TreeItem whose children it
        /// holds, so a CollectionChanged sender can be resolved to its parent. Only collections
        /// implementing INotifyCollectionChanged are entered.
        /// </summary>
        private readonly IDictionary<IEnumerable, TreeItem> _parentDictionary =
            new Dictionary<IEnumerable, TreeItem>(new IdentityEqualityComparer());

        #endregion

        public TreeItemProjection(ITreeModel treeModel)
        {
            Guard.ArgumentIsNotNull(treeModel);

            // The handlers are stored once so the same delegate instances are both added and
            // removed.
            _collectionChangedHandler = OnCollectionChanged;
            _treeItemPropertyChangedHandler = OnTreeItemPropertyChanged;

            SourceTreeModel = treeModel;

            // The hidden root wraps no value; its children, taken from SourceTreeModel.Roots,
            // become the projection's roots.
            Register(_root);
        }

        public ITreeModel SourceTreeModel { get; }

        public IEnumerable Roots
        {
            get
            {
                var value = GetChildren(_root);

                Guard.ArgumentIsNotNull(value);

                return value;
            }
        }

        public IEnumerable GetChildren(object parent)
        {
            // Only registered TreeItems are accepted: any other object fails the cast, and an
            // unregistered TreeItem makes the indexer throw KeyNotFoundException. A collapsed item
            // yields an empty list.
            Guard.ArgumentIsNotNull(parent);

            var children = _childrenDictionary[(TreeItem)parent];

            Guard.ArgumentIsNotNull(children);

            return children;
        }

        public bool ForceExpandNewTreeItems { get; set; }

        public void EnsureAvailable(object value)
        {
            // Expands each ancestor on the source path so the wrapper for value gets created,
            // matching by reference at each level, and leaves the value's own item as it is. For a
            // path [A, B, C] it expands A, finds B among A's new children, expands B and finds C.
            // It stops quietly when the path is empty or a step has no matching wrapper.
            var pathFromRootToValue = SourceTreeModel.GetPathFromRootTo(value).ToArray();
            if (!pathFromRootToValue.Any())
                return;
            var treeItem = Roots.Cast<TreeItem>().FirstOrDefault(item => ReferenceEquals(item.Value, pathFromRootToValue[0]));
            if (treeItem == null)
                return;
            foreach (var pathItem in pathFromRootToValue.Skip(1))
            {
                if (!treeItem.IsExpanded)
                    treeItem.IsExpanded = true;
                treeItem = GetChildren(treeItem).Cast<TreeItem>().FirstOrDefault(child => ReferenceEquals(child.Value, pathItem));
                if (treeItem == null)
                    break;
            }
        }

        public void DetachFromSourceTreeModel()
        {
            // Collapsing the root unregisters and disposes the whole projected tree and drops
            // every source subscription; the asserts check that only the root's own entry remains.
            _root.IsExpanded = false;
            _root.Dispose();

            Guard.Assert(_parentDictionary.Count == 0);
            Guard.Assert(_childrenDictionary.Count == 1);
            Guard.Assert(_childrenDictionary.ContainsKey(_root));
        }

        private void Expand(TreeItem treeItem)
        {
            if (!_childrenDictionary.TryGetValue(treeItem, out var children))
                return;

            // Each source child is wrapped and registered; a wrapper that starts expanded recurses
            // into its own children here.
            children.AddRange(GetSourceTreeModelChildren(treeItem).Cast<object>().Select(child => Register(child, treeItem)));

            // Subscribing after the fill means later source changes arrive as deltas against a
            // list that already matches the source.
            SubscribeToChildrenCollectionChangedEvent(treeItem);
        }

        private void Collapse(TreeItem treeItem)
        {
            if (!_childrenDictionary.TryGetValue(treeItem, out var children))
                return;

            // The snapshot is taken before Clear so the removed wrappers can still be
            // unregistered; each one collapses its own expanded subtree first.
            var items = children.ToArray();
            children.Clear();

            foreach (var item in items)
                Unregister(item);

            // This resolves the source collection again, so the reverse-map entry is removed only
            // if the source returns the same instance it returned at subscribe time.
            UnsubscribeFromChildrenCollectionChangedEvent(treeItem);
        }

        private TreeItem Register(object value, TreeItem parent)
        {
            var treeItem = new TreeItem(value, parent, SourceTreeModel);
            // The flag is set before the handler is attached, so no event fires;
            // Register(treeItem) then sees IsExpanded and expands directly.
            if (ForceExpandNewTreeItems && treeItem.IsExpandable)
                treeItem.IsExpanded = true;
            Register(treeItem);
            return treeItem;
        }

        private void Register(TreeItem treeItem)
        {
            // The entry must exist before Expand, which returns early without it; Add throws if
            // the same instance is registered twice.
            _childrenDictionary.Add(treeItem, new BulkObservableCollection<TreeItem>());
            treeItem.PropertyChanged += _treeItemPropertyChangedHandler;

            if (treeItem.IsExpanded)
                Expand(treeItem);
        }

        private void Unregister(TreeItem treeItem)
        {
            // Collapse needs the dictionary entry, so it runs before the entry is removed.
            if (treeItem.IsExpanded)
                Collapse(treeItem);

            _childrenDictionary.Remove(treeItem);
            treeItem.PropertyChanged -= _treeItemPropertyChangedHandler;
            treeItem.Dispose();
        }

        private void SubscribeToChildrenCollectionChangedEvent(TreeItem treeItem)
        {
            var children = GetSourceTreeModelChildren(treeItem);

            if (children is not INotifyCollectionChanged notifyCollectionChanged)
                return;

            _parentDictionary.Add(children, treeItem);
            notifyCollectionChanged.CollectionChanged += _collectionChangedHandler;
        }

        private void UnsubscribeFromChildrenCollectionChangedEvent(TreeItem treeItem)
        {
            var children = GetSourceTreeModelChildren(treeItem);

            if (children is not INotifyCollectionChanged notifyCollectionChanged)
                return;

            _parentDictionary.Remove(children);
            notifyCollectionChanged.CollectionChanged -= _collectionChangedHandler;
        }

        private IEnumerable GetSourceTreeModelChildren(TreeItem treeItem)
        {
            // The root has no value, so its children come from Roots rather than GetChildren.
            return ReferenceEquals(treeItem, _root) ? SourceTreeModel.Roots : SourceTreeModel.GetChildren(treeItem.Value);
        }

        private void OnTreeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(TreeItem.IsExpanded))
                return;

            var treeItem = (TreeItem)sender;

            if (treeItem.IsExpanded)
                Expand(treeItem);
            else
                Collapse(treeItem);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            // Finds the parent by the sender's identity and applies the change to that parent's
            // projected list. Replace and any other action throw NotSupportedException.
            var children = (IEnumerable)sender;

            var parent = _parentDictionary[children];

            Guard.Assert(parent.IsExpanded);

            var projection = _childrenDictionary[parent];

            switch (eventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    OnAdd(eventArgs, projection, parent);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    OnRemove(eventArgs, projection);
                    break;

                case NotifyCollectionChangedAction.Reset:
                {
                    // Existing wrappers are keyed by their value so they survive a reset along
                    // with their expanded state. For old children [A, B, C] and a new source list
                    // [C, D], C's wrapper is reused, D gets a new one, and A and B are
                    // unregistered. A value present twice makes ToDictionary throw.
                    var oldTreeItemDictionary = projection.ToDictionary(treeItem => treeItem.Value, new IdentityEqualityComparer());

                    projection.Reset(children.Cast<object>().Select(item =>
                    {
                        if (oldTreeItemDictionary.TryGetValue(item, out var treeItem))
                        {
                            oldTreeItemDictionary.Remove(item);
                            return treeItem;
                        }

                        return Register(item, parent);
                    }));

                    // Only wrappers not claimed by the selector remain here, so this pass has to
                    // follow Reset.
                    foreach (var obj in oldTreeItemDictionary.Values)
                        Unregister(obj);
                    break;
                }

                case NotifyCollectionChangedAction.Move:
                    // A move is handled as removal plus insertion, so the moved values get new
                    // wrappers and the old ones are unregistered together with their expanded
                    // subtrees.
                    OnRemove(eventArgs, projection);
                    OnAdd(eventArgs, projection, parent);
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        private void OnAdd(NotifyCollectionChangedEventArgs eventArgs, BulkObservableCollection<TreeItem> projection, TreeItem parent)
        {
            // Wrappers for the new items are inserted as one block at the source's starting index,
            // keeping positions aligned with the source.
            projection.Insert(eventArgs.NewStartingIndex, eventArgs.NewItems.Cast<object>().Select(newItem => Register(newItem, parent)));
        }

        private void OnRemove(NotifyCollectionChangedEventArgs eventArgs, BulkObservableCollection<TreeItem> projection)
        {
            // Removes OldItems.Count wrappers starting at OldStartingIndex and unregisters each
            // one returned.
            foreach (var treeItem in projection.Remove(eventArgs.OldStartingIndex, eventArgs.OldItems.Count))
                Unregister(treeItem);
        }
    }
}
