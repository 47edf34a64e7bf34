/*
 * Builds a tree with the same shape as a source tree model, each source node replaced by the
 * object the selector returns for it. Add walks the source depth-first, selecting each node once
 * and keeping, for each output, a CollectionSelectProjection over the node's source children that
 * finds outputs through _itemOutDictionary. Watched source collections get one handler attached
 * before the projection is created and one after; since event handlers run in the order they were
 * attached, new items are mapped before the projection sees them, and removed items are unmapped
 * only after. Only Add and Remove changes are handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using NorveVia.UI.Core;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Mvvm;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel
{
    public sealed class TreeModelSelectProjection<TIn, TOut> : BaseViewModel, ITreeModel
        where TIn : class
        where TOut : class
    {
        /// <summary>
        /// Every node reachable from the source roots is selected once here, during construction.
        /// </summary>
        public TreeModelSelectProjection(ITreeModel treeModel, Func<TIn, TOut> selector)
        {
            Guard.ArgumentIsNotNull(treeModel, "treeModel");
            Guard.ArgumentIsNotNull(selector, "selector");
            _beforeCollectionSelectProjectionChangedHandler = OnBeforeCollectionSelectProjectionChanged;
            _afterCollectionSelectProjectionChangedHandler = OnAfterCollectionSelectProjectionChanged;
            _treeModel = treeModel;
            _selector = selector;
            Roots = Add(treeModel.Roots);
        }

        public IEnumerable Roots
        {
            get
            {
                Guard.ArgumentIsNotNull(_roots, "_roots");
                return _roots;
            }
            private set
            {
                _roots = value;
            }
        }

        /// <summary>
        /// Throws InvalidCastException if parent is not a TOut and KeyNotFoundException if it is
        /// not an output of this projection.
        /// </summary>
        public IEnumerable GetChildren(object parent)
        {
            Guard.ArgumentIsNotNull(parent, "parent");
            var children = _childrenDictionary[(TOut)parent];
            Guard.ArgumentIsNotNull(children, "children");
            return children;
        }

        /// <summary>
        /// Children are added before the collection is watched, so the whole subtree is in both
        /// dictionaries first.
        /// </summary>
        private IEnumerable Add(IEnumerable items)
        {
            foreach (TIn item in items.Cast<TIn>())
            {
                Add(item);
            }

            var notifyCollectionChanged = items as INotifyCollectionChanged;

            // do not combine subscribe to OnItemsChanged for children and handling of OnBeforeCollectionSelectProjectionChanged to maintain order: parent-first, children-last
            if (notifyCollectionChanged != null)
            {
                notifyCollectionChanged.CollectionChanged += _beforeCollectionSelectProjectionChangedHandler;
            }

            // The lambda reads _itemOutDictionary at lookup time, so it finds only items already
            // passed through Add.
            var outItems = new CollectionSelectProjection<TIn, TOut>(items, item => _itemOutDictionary[item]);

            // do not combine subscribe to OnItemsChanged for children and handling of OnAfterCollectionSelectProjectionChanged to maintain order: children-first, parent-last
            if (notifyCollectionChanged != null)
            {
                notifyCollectionChanged.CollectionChanged += _afterCollectionSelectProjectionChangedHandler;
            }

            return outItems;
        }

        /// <summary>
        /// Example: for a node with two children, the selector runs for the node, then each child's
        /// subtree is added through the recursive Add, and only then is the node mapped to its
        /// output.
        /// </summary>
        private void Add(TIn item)
        {
            var outItem = _selector(item);
            // Outputs are compared by identity, so a selector returning one instance for two nodes
            // throws here; a source node met twice with a fresh output throws instead from
            // _itemOutDictionary.Add.
            if (_childrenDictionary.ContainsKey(outItem))
            {
#pragma warning disable CA2201 // Do not raise reserved exception types
                throw new ArgumentException($"An item with the same key has already been added. Key='{outItem}' ({outItem?.GetType().Name})");
#pragma warning restore CA2201 // Do not raise reserved exception types
            }

            _childrenDictionary.Add(outItem, Add(_treeModel.GetChildren(item)));
            _itemOutDictionary.Add(item, outItem);
        }

        private void Remove(IEnumerable items)
        {
            foreach (TIn item in items.Cast<TIn>())
            {
                Remove(item);
            }

            // Both handlers come off together, as Add attached both to the same collection.
            var notifyCollectionChanged = items as INotifyCollectionChanged;
            if (notifyCollectionChanged != null)
            {
                notifyCollectionChanged.CollectionChanged -= _beforeCollectionSelectProjectionChangedHandler;
                notifyCollectionChanged.CollectionChanged -= _afterCollectionSelectProjectionChangedHandler;
            }
        }

        /// <summary>
        /// Tears down depth-first: the children's subtrees and handlers go first, then this node's
        /// projection is unsubscribed and both mappings dropped.
        /// </summary>
        private void Remove(TIn item)
        {
            Remove(_treeModel.GetChildren(item));
            var outItem = _itemOutDictionary[item];
            ((CollectionSelectProjection<TIn, TOut>)_childrenDictionary[outItem]).Unsubscribe();
            _childrenDictionary.Remove(outItem);
            _itemOutDictionary.Remove(item);
        }

        /// <summary>
        /// Runs ahead of any handler the projection attached: on Add it selects and maps the new
        /// items and their subtrees so the projection can look them up. Replace, Move and Reset
        /// throw.
        /// </summary>
        private void OnBeforeCollectionSelectProjectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (TIn newItem in notifyCollectionChangedEventArgs.NewItems.Cast<TIn>())
                    {
                        Add(newItem);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Runs after any handler the projection attached, so removed items and their subtrees are
        /// unmapped only once the projection has dropped them.
        /// </summary>
        private void OnAfterCollectionSelectProjectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (TIn oldItem in notifyCollectionChangedEventArgs.OldItems.Cast<TIn>())
                    {
                        Remove(oldItem);
                    }

                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        private readonly NotifyCollectionChangedEventHandler _beforeCollectionSelectProjectionChangedHandler;
        private readonly NotifyCollectionChangedEventHandler _afterCollectionSelectProjectionChangedHandler;
        private readonly ITreeModel _treeModel;
        private readonly Func<TIn, TOut> _selector;
        /// <summary>
        /// Maps each source node, by identity, to its selected output.
        /// </summary>
        private readonly IDictionary<TIn, TOut> _itemOutDictionary = new Dictionary<TIn, TOut>(new IdentityEqualityComparer<TIn>());
        /// <summary>
        /// Maps each output, by identity, to the projection of its children.
        /// </summary>
        private readonly IDictionary<TOut, IEnumerable> _childrenDictionary = new Dictionary<TOut, IEnumerable>(new IdentityEqualityComparer());
        private IEnumerable _roots;
    }
}
