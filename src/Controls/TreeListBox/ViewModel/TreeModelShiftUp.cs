/*
 * Removes the top level of a source tree model: the roots become the children of every source
 * root, concatenated in the order of those roots, while deeper nodes keep their source children.
 * The constructor reads the source roots once and keeps their children collections, in order, in
 * _children. Only those collections are watched, and each change is applied to the run of items
 * that collection fills in _roots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Mvvm;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel
{
    public sealed class TreeModelShiftUp : BaseViewModel, ITreeModel
    {
        public TreeModelShiftUp(ITreeModel treeModel)
        {
            Guard.ArgumentIsNotNull(treeModel, "treeModel");
            _onChildrenCollectionChangedHandler = OnChildrenCollectionChanged;
            var children = treeModel.Roots.Cast<object>().Select(treeModel.GetChildren);
            foreach (var child in children)
            {
                // The position in _children fixes where this collection's items sit in _roots,
                // which the offset in OnChildrenCollectionChanged relies on.
                _children.Add(child);
                foreach (var item in child.Cast<object>())
                {
                    _roots.Add(item);
                }

                var notifyCollectionChanged = child as INotifyCollectionChanged;
                if (notifyCollectionChanged != null)
                {
                    notifyCollectionChanged.CollectionChanged += _onChildrenCollectionChangedHandler;
                }
            }

            _treeModel = treeModel;
        }

        public IEnumerable Roots
        {
            get
            {
                Guard.ArgumentIsNotNull(_roots, "_roots");
                return _roots;
            }
        }

        /// <summary>
        /// Every root here is a source node, so all lookups go straight to the source model.
        /// </summary>
        public IEnumerable GetChildren(object parent)
        {
            Guard.ArgumentIsNotNull(parent, "parent");
            var children = _treeModel.GetChildren(parent);
            Guard.ArgumentIsNotNull(children, "children");
            return children;
        }

        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            // The sender's items stand in the roots after the items of the child collections
            // before it.
            var offset = _children.TakeWhile(child => child != sender).Sum(child => child.Cast<object>().Count());
            switch (eventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Example: with children collections [a, b], [c] and [d, e], a change in the
                    // third gives offset 3, so an item added at its index 1 goes to roots index 4,
                    // between d and e.
                    var index = offset + eventArgs.NewStartingIndex;
                    foreach (var newItem in eventArgs.NewItems.Cast<object>())
                    {
                        // New items go to the place they have among the children of their root.
                        _roots.Insert(index++, newItem);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in eventArgs.OldItems.Cast<object>())
                    {
                        // Removes the first item in _roots equal to each old item.
                        _roots.Remove(oldItem);
                    }

                    break;
                default:
                    // Replace, Move and Reset: the sender's part of the roots is filled again from
                    // its current items.
                    var count = _roots.Count - offset -
                                _children.SkipWhile(child => child != sender).Skip(1).Sum(child => child.Cast<object>().Count());
                    // The count comes from the other collections, which have not changed, so it is
                    // the sender's old size: with 5 roots, offset 2 and 1 item after the sender, 2
                    // items are removed at index 2 and the sender's current items are inserted
                    // there.
                    for (var i = 0; i < count; i++)
                    {
                        _roots.RemoveAt(offset);
                    }

                    foreach (var item in ((IEnumerable)sender).Cast<object>())
                    {
                        _roots.Insert(offset++, item);
                    }

                    break;
            }
        }

        private readonly NotifyCollectionChangedEventHandler _onChildrenCollectionChangedHandler;
        private readonly ITreeModel _treeModel;
        private readonly List<IEnumerable> _children = new List<IEnumerable>();
        private readonly ObservableCollection<object> _roots = new ObservableCollection<object>();
    }
}
