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
    /// <summary>
    /// Removes the top level of a tree model: the children of all its roots become the new roots.
    /// </summary>
    public sealed class TreeModelShiftUp : BaseViewModel, ITreeModel
    {
        public TreeModelShiftUp(ITreeModel treeModel)
        {
            Guard.ArgumentIsNotNull(treeModel, "treeModel");
            _onChildrenCollectionChangedHandler = OnChildrenCollectionChanged;
            // The roots are read once at construction; roots added or removed later are not
            // followed, only their child collections.
            var children = treeModel.Roots.Cast<object>().Select(treeModel.GetChildren);
            foreach (var child in children)
            {
                foreach (var item in child.Cast<object>())
                {
                    // Children of all roots are concatenated in root order.
                    _roots.Add(item);
                }

                var notifyCollectionChanged = child as INotifyCollectionChanged;
                if (notifyCollectionChanged != null)
                {
                    notifyCollectionChanged.CollectionChanged += _onChildrenCollectionChangedHandler;
                }
            }

            // Assigned after the loop; GetChildren must not be called before construction ends.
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

        public IEnumerable GetChildren(object parent)
        {
            Guard.ArgumentIsNotNull(parent, "parent");
            var children = _treeModel.GetChildren(parent);
            Guard.ArgumentIsNotNull(children, "children");
            return children;
        }

        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            switch (eventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var newItem in eventArgs.NewItems.Cast<object>())
                    {
                        // New items are appended at the end, not at the matching position, so
                        // order can drift from the source.
                        _roots.Add(newItem);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in eventArgs.OldItems.Cast<object>())
                    {
                        // Removal is by equality and removes the first match only, so equal items
                        // under different roots can be confused.
                        _roots.Remove(oldItem);
                    }

                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        private readonly NotifyCollectionChangedEventHandler _onChildrenCollectionChangedHandler;
        private readonly ITreeModel _treeModel;
        private readonly ObservableCollection<object> _roots = new ObservableCollection<object>();
    }
}
