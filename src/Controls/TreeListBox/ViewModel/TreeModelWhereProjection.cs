using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorveVia.UI.Core;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Mvvm;
using NorveVia.UI.Framework.Threading.Executing;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel
{
    /// <summary>
    /// Predicate based projection of a tree.
    /// The projection should be processed on the UI thread.
    /// </summary>
    /// <typeparam name="T">The type of item to project.</typeparam>
    public sealed class TreeModelWhereProjection<T> : BaseViewModel, ITreeModel where T : class
    {
        /// <summary>
        /// Keyed by the source item with an identity comparer, so two distinct items that compare
        /// equal still get separate entries; a duplicate reference is rejected by the Add methods.
        /// </summary>
        private readonly IDictionary<T, IEnumerable> _childrenDictionary = new Dictionary<T, IEnumerable>(new IdentityEqualityComparer());
        /// <summary>
        /// Maps a child projection to the item that owns it and the projection holding that item,
        /// so a child change can refresh the owner's visibility.
        /// </summary>
        private readonly IDictionary<IEnumerable, Parent> _parentDictionary = new Dictionary<IEnumerable, Parent>();
        /// <summary>
        /// Keyed by the source collection, so a source change can be routed to the projection built
        /// over it.
        /// </summary>
        private readonly IDictionary<IEnumerable, CollectionWhereProjection<T>> _projectionDictionary = new Dictionary<IEnumerable, CollectionWhereProjection<T>>();

        /// <summary>
        /// Handlers are stored once in fields so the same delegate instance can later be
        /// unsubscribed.
        /// </summary>
        private readonly NotifyCollectionChangedEventHandler _beforeCollectionWhereProjectionChangedHandler;
        private readonly NotifyCollectionChangedEventHandler _afterCollectionWhereProjectionChangedHandler;
        private readonly NotifyCollectionChangedEventHandler _collectionWhereProjectionChangedHandler;
        /// <summary>
        /// Parents are collected here so several child changes in one dispatcher turn cause one
        /// refresh per parent.
        /// </summary>
        private readonly ISet<Parent> _deferredParentProjectionUpdateSet = new HashSet<Parent>();
        private readonly ITreeModel _treeModel;
        private readonly Predicate<T> _predicate;
        private readonly IEnumerable<string> _predicatePropertyNames;

        /// <summary>
        /// Set during Refresh so child projections changing on the way up do not queue deferred
        /// parent updates that Refresh already covers.
        /// </summary>
        private bool _isUpdateRunning;
        private Task _deferredParentProjectionUpdateTask;



        private IEnumerable _roots;

        /// <summary>
        /// Inits a new instance of the TreeModelWhereProjection class.
        /// </summary>
        /// <param name="treeModel">The tree to project.</param>
        /// <param name="predicate">The predicate to use to project the tree.</param>
        /// <param name="predicatePropertyNames">Names of the properties to check for applying the predicates result for each item.</param>
        public TreeModelWhereProjection(ITreeModel treeModel, Predicate<T> predicate, IEnumerable<string> predicatePropertyNames)
        {
            Guard.ArgumentIsNotNull(treeModel);
            Guard.ArgumentIsNotNull(predicate);
            Guard.ArgumentIsNotNull(predicatePropertyNames);

            _beforeCollectionWhereProjectionChangedHandler = OnBeforeCollectionWhereProjectionChanged;
            _afterCollectionWhereProjectionChangedHandler = OnAfterCollectionWhereProjectionChanged;
            _collectionWhereProjectionChangedHandler = OnCollectionWhereProjectionChanged;

            _treeModel = treeModel;
            _predicate = predicate;
            _predicatePropertyNames = predicatePropertyNames;
            // Builds every projection bottom-up, so the root projection exists once construction
            // returns.
            Roots = Add(treeModel.Roots);
        }

        /// <summary>
        /// Gets the root elements of the tree.
        /// </summary>
        public IEnumerable Roots
        {
            get
            {
                Guard.ArgumentIsNotNull(_roots);
                return _roots;
            }
            private set
            {
                _roots = value;
            }
        }

        /// <summary>
        /// Returns the children of the specified parent.
        /// </summary>
        /// <param name="parent">The parent to obtain children for.</param>
        /// <returns>The children of the parent.</returns>
        public IEnumerable GetChildren(object parent)
        {
            Guard.ArgumentIsNotNull(parent);
            // Throws KeyNotFoundException for an item that was never added through this
            // projection.
            var children = _childrenDictionary[(T)parent];
            Guard.ArgumentIsNotNull(children);
            return children;
        }

        /// <summary>
        /// Updates the projection.
        /// </summary>
        public void Refresh()
        {
            // Reset in finally so an exception inside Refresh does not leave projection change
            // events muted for good.
            _isUpdateRunning = true;
            try
            {
                Refresh(_treeModel.Roots);
            }
            finally
            {
                _isUpdateRunning = false;
            }
        }

        /// <summary>
        /// Detatch the projection from the source tree.
        /// </summary>
        public void DetachFromSourceTreeModel()
        {
            // The handlers of this instance are removed from every tracked source and projection;
            // the dictionaries keep their content.
            foreach (var projection in _projectionDictionary)
            {
                if (projection.Key is INotifyCollectionChanged notifyCollectionChanged)
                {
                    notifyCollectionChanged.CollectionChanged -= _beforeCollectionWhereProjectionChangedHandler;
                    notifyCollectionChanged.CollectionChanged -= _afterCollectionWhereProjectionChangedHandler;
                }

                projection.Value.DetachFromSourceCollection();
                ((INotifyCollectionChanged)projection.Value).CollectionChanged -= _collectionWhereProjectionChangedHandler;
            }
        }

        /// <summary>
        /// Refreshes the collection where projections based on the specified collection.
        /// </summary>
        /// <param name="collection">The collection to refresh.</param>
        private void Refresh(IEnumerable collection)
        {
            // Collections with no projection, such as the empty static ones replaced in Add, have
            // nothing to refresh.
            if (!_projectionDictionary.TryGetValue(collection, out var projection))
            {
                return;
            }

            // Refresh all the children first.
            foreach (var children in collection.Cast<T>().Select(_treeModel.GetChildren))
            {
                Refresh(children);
            }

            projection.Refresh();
        }

        /// <summary>
        /// Adds the specified collection to the projection.
        /// </summary>
        /// <param name="collection">The collection to add.</param>
        /// <returns>The CollectionWhereProjection created for the collection.</returns>
        private IEnumerable Add(IEnumerable collection)
        {
            /* If the collection itself is not able to supply collection chanaged events,
             * check it's content for events. If the content doesn't support such events,
             * the collection _must_ be static. If it's static and empty, no need to track
             * changes of it's child elements.
             */
            if ((collection as INotifyCollectionChanged) == null &&
                !collection.Cast<T>().Any())
            {
                // An empty shared sequence stands in for the children; it is never put in the
                // projection dictionary, so Refresh and Remove skip it.
                return Enumerable.Empty<T>();
            }


            // Children are projected before this collection's projection is built, so its filter
            // sees the filtered children of each item.
            foreach (var current in collection.Cast<T>())
            {
                if (_childrenDictionary.ContainsKey(current))
                {
                    throw new ArgumentException($"An item with the same key has already been added. Key='{current}' ({current?.GetType().Name})");
                }

                _childrenDictionary.Add(current, Add(_treeModel.GetChildren(current)));
            }

            var notifyCollectionChanged = collection as INotifyCollectionChanged;
            if (notifyCollectionChanged != null)
            {
                // Subscribed before the projection itself subscribes, so for Add the child
                // projections exist before the projection evaluates the new item.
                notifyCollectionChanged.CollectionChanged += _beforeCollectionWhereProjectionChangedHandler;
            }

            var collectionWhereProjection = new CollectionWhereProjection<T>(collection, HasChildrenOrPredicateHolds, _predicatePropertyNames);
            ((INotifyCollectionChanged)collectionWhereProjection).CollectionChanged += _collectionWhereProjectionChangedHandler;

            if (notifyCollectionChanged != null)
            {
                // Subscribed after the projection, so on Remove the projection has dropped the
                // item before its children stop being tracked.
                notifyCollectionChanged.CollectionChanged += _afterCollectionWhereProjectionChangedHandler;
            }

            _projectionDictionary.Add(collection, collectionWhereProjection);

            foreach (var current in collection.Cast<T>())
            {
                var children = _childrenDictionary[current] as CollectionWhereProjection<T>;
                if (children != null)
                {
                    _parentDictionary.Add(children, new Parent { CollectionWhereProjection = collectionWhereProjection, Item = current });
                }
            }

            return collectionWhereProjection;
        }
        /// <summary>
        /// Removes the specified collection recursively.
        /// </summary>
        /// <param name="collection">The collection to remove.</param>
        private void Remove(IEnumerable collection)
        {
            var notifyCollectionChanged = collection as INotifyCollectionChanged;
            if (notifyCollectionChanged != null)
            {
                notifyCollectionChanged.CollectionChanged -= _beforeCollectionWhereProjectionChangedHandler;
                notifyCollectionChanged.CollectionChanged -= _afterCollectionWhereProjectionChangedHandler;
            }

            // Each item's entries are dropped and its children are removed recursively before this
            // collection's own projection is detached.
            foreach (var current in collection.Cast<T>())
            {
                _parentDictionary.Remove(_childrenDictionary[current]);
                _childrenDictionary.Remove(current);
                Remove(_treeModel.GetChildren(current));
            }

            // Reached for static child sequences that never got a projection.
            if (!_projectionDictionary.TryGetValue(collection, out var projection))
            {
                // Non collection where projections must not be removed.
                return;
            }

            projection.DetachFromSourceCollection();
            ((INotifyCollectionChanged)projection).CollectionChanged -= _collectionWhereProjectionChangedHandler;
            _projectionDictionary.Remove(collection);
        }

        /// <summary>
        /// Adds the specified item of the specified collection where projection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <param name="collectionWhereProjection">The collection where projection that contains the item.</param>
        private void Add(T item, CollectionWhereProjection<T> collectionWhereProjection)
        {
            // Children are added first so the item's visibility test can already see them.
            var children = Add(_treeModel.GetChildren(item));
            if (_childrenDictionary.ContainsKey(item))
            {
                throw new ArgumentException($"An item with the same key has already been added. Key='{item}' ({item?.GetType().Name})");
            }

            _childrenDictionary.Add(item, children);

            // Only a child projection gets a parent entry; the empty static sequence from Add has
            // none.
            if (children is INotifyCollectionChanged)
            {
                _parentDictionary.Add(children, new Parent { CollectionWhereProjection = collectionWhereProjection, Item = item });
            }
            else
            {
                // Static collection children aren't tracked.
            }
        }

        /// <summary>
        /// Removes the specified item recursively.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        private void Remove(T item)
        {
            // Children are removed before the item's own entries, while its child sequence can
            // still be looked up.
            Remove(_treeModel.GetChildren(item));
            _parentDictionary.Remove(_childrenDictionary[item]);
            _childrenDictionary.Remove(item);
        }

        /// <summary>
        /// Checks if the predicate holds for the specified item, or if the item has children.
        /// </summary>
        /// <param name="item">The item to check the predicate for.</param>
        /// <returns> true if the item has children, or if the predicate holds for the item.</returns>
        private bool HasChildrenOrPredicateHolds(T item)
        {
            // An item stays visible when it has at least one visible child, even if the predicate
            // fails, so ancestors of matches remain in the tree.
            return _childrenDictionary.TryGetValue(item, out var children) && children.Cast<T>().Any() || _predicate(item);
        }
        #region Event handling

        /// <summary>
        /// Handles changes to the collections that have been added to the tree.
        /// </summary>
        /// <remarks>This callback MUST be invoked _before_ the change has been processed by the 
        /// collection where projection. This ensures that we still have access
        /// to the children collection of the removed item.</remarks>
        /// <param name="sender">The collection that has been changed.</param>
        /// <param name="notifyCollectionChangedEventArgs">A <see cref="NotifyCollectionChangedEventArgs"/> that contains the event data.</param>
        private void OnBeforeCollectionWhereProjectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Add runs before the projection sees the new items, so their child
                    // projections exist when the projection filters them.
                    var collectionWhereProjection = _projectionDictionary[sender as IEnumerable];
                    foreach (var item in notifyCollectionChangedEventArgs.NewItems.Cast<T>())
                    {
                        Add(item, collectionWhereProjection);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Remove is handled in the after handler, once the projection has dropped the
                    // items.
                    break;

                default:
                    throw new NotSupportedException($"NotifyCollectionChangedAction.{notifyCollectionChangedEventArgs.Action} is not supported by TreeModelWhereProjection.OnBeforeCollectionWhereProjectionChanged.");
            }
        }

        /// <summary>
        /// Handles changes to the collections that have been projected based on
        /// another collections.
        /// </summary>
        /// <param name="sender">The collection that has been changed.</param>
        /// <param name="notifyCollectionChangedEventArgs">A <see cref="NotifyCollectionChangedEventArgs"/> that contains the event data.</param>
        private void OnCollectionWhereProjectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            var collectionWhereProjection = sender as CollectionWhereProjection<T>;
            Guard.ArgumentIsNotNull(collectionWhereProjection);

            // During Refresh the parents are refreshed directly in child-first order, so no
            // deferred update is queued.
            if (_isUpdateRunning)
            {
                return;
            }

            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // All visible items came in with this change, so the collection went from
                    // empty to non-empty and the parent's visibility may change.
                    if (notifyCollectionChangedEventArgs.NewItems.Count == collectionWhereProjection.Count)
                    {
                        UpdateParentProjectionAsync(collectionWhereProjection);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // The collection just became empty, so the parent may lose its reason to stay
                    // visible.
                    if (collectionWhereProjection.Count == 0)
                    {
                        UpdateParentProjectionAsync(collectionWhereProjection);
                    }
                    break;

                default:
                    throw new NotSupportedException($"NotifyCollectionChangedAction.{notifyCollectionChangedEventArgs.Action} is not supported by TreeModelWhereProjection.OnCollectionWhereProjectionChanged.");
            }
        }

        /// <summary>
        /// Handles changes to the collections that have been added to the tree.
        /// </summary>
        /// <remarks>This callback MUST be invoked _after_ the change has been processed by the 
        /// collection where projection. Newly added items must still be available when adding
        /// them. Items that are removed are removed from the collection where projection but 
        /// must still be parsed to stop tracking their children.</remarks>
        /// <param name="sender">The collection that has been changed.</param>
        /// <param name="notifyCollectionChangedEventArgs">A <see cref="NotifyCollectionChangedEventArgs"/> that contains the event data.</param>
        private void OnAfterCollectionWhereProjectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Each removed item's children are untracked recursively.
                    foreach (var item in notifyCollectionChangedEventArgs.OldItems.Cast<T>())
                    {
                        Remove(item);
                    }
                    break;

                default:
                    throw new NotSupportedException($"NotifyCollectionChangedAction.{notifyCollectionChangedEventArgs.Action} is not supported by TreeModelWhereProjection.OnAfterCollectionWhereProjectionChanged.");
            }
        }

        /// <summary>
        /// Updates the  parent projection async.
        /// </summary>
        /// <param name="collectionWhereProjection">The collection.</param>
        private void UpdateParentProjectionAsync(IEnumerable collectionWhereProjection)
        {
            // Root projections have no parent and need no update.
            if (!_parentDictionary.TryGetValue(collectionWhereProjection, out var parent))
            {
                return;
            }

            _deferredParentProjectionUpdateSet.Add(parent);
            // Only one task is queued at a time; later requests in the same turn just add to the
            // set.
            if (_deferredParentProjectionUpdateTask == null)
            {
                // Runs on the captured synchronization context, which must be the UI thread, so
                // the refresh happens later on the same thread.
                _deferredParentProjectionUpdateTask = Task.Factory.StartNew(
                    UpdateParentProjections,
                    CancellationToken.None,
                    TaskCreationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Updates the parent projections of the elements in the _deferredParentProjectionUpdateSet.
        /// </summary>
        private void UpdateParentProjections()
        {
            // The set is copied and cleared and the task field reset first, so updates queued by
            // these refreshes start a new pass instead of being lost.
            var updateSet = new HashSet<Parent>(_deferredParentProjectionUpdateSet);
            _deferredParentProjectionUpdateSet.Clear();
            _deferredParentProjectionUpdateTask = null;

            foreach (var parent in updateSet)
            {
                // Refreshing the parent item can empty or fill its own collection, which in turn
                // queues the next level up.
                parent.CollectionWhereProjection.Refresh(parent.Item);
            }
        }

        #endregion

        /// <summary>
        /// Provides information about a parent in the tree.
        /// </summary>
        private struct Parent
        {
            /// <summary>
            /// Gets or sets the collection where projection that contains the parent.
            /// </summary>
            public CollectionWhereProjection<T> CollectionWhereProjection { get; set; }

            /// <summary>
            /// Gets or sets the parent itself.
            /// </summary>
            public T Item { get; set; }

            /// <summary>
            /// Checks if the specified object is equal to the current parent.
            /// </summary>
            /// <param name="obj">The object to compare with the current object.</param>
            /// <returns>true if the specified object is equal to the current parent; otherwise, false.</returns>
            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                var parent = (Parent)obj;
                // Identity comparison matches the identity keyed children dictionary.
                return ReferenceEquals(parent.CollectionWhereProjection, CollectionWhereProjection) && ReferenceEquals(parent.Item, Item);
            }

            /// <summary>
            /// Returns a hash code for the current object.
            /// </summary>
            /// <returns>A 32-bit signed integer that is the hash code for current object.</returns>
            public override int GetHashCode()
            {
                unchecked
                {
                    // FNV-style mixing of the two hash codes; unchecked lets the multiplication
                    // wrap instead of throwing.
                    var hash = (int)2166136261;
                    hash = hash * 16777619 ^ CollectionWhereProjection.GetHashCode();
                    hash = hash * 16777619 ^ Item.GetHashCode();
                    return hash;
                }
            }
        }
    }
}
