/*
 * Presents a tree model as a flat read-only list in depth-first pre-order and keeps that list in
 * step with the model's observable child collections. Each child collection is linked to its
 * parent node, each listed item to the collection holding it, and each parent to its number of
 * listed descendants. From these links, IndexOf turns a position inside a collection into a
 * position in the flat list. The constructor fills the list through an ItemsModifier in one bulk
 * insert. Afterwards, Add, Remove and Reset events on a tracked collection insert or remove the
 * affected subtrees, then push the change in descendant count up to the root.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System;
using NorveVia.UI.Core;
using NorveVia.UI.Core.Collections;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Log;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel {
    using IEnumerable=System.Collections.IEnumerable;

    public sealed class TreeModelFlatProjection<T> :ReadOnlyCollection<T>,ITreeModelProjection,INotifyCollectionChanged,INotifyPropertyChanged
    where T : class {
        /// <summary>
        /// Sentinel parent of the Roots collection; it never appears in the list.
        /// </summary>
        readonly object _root=new object();
        readonly NotifyCollectionChangedEventHandler _treeModelCollectionChangedHandler;
        /// <summary>
        /// Maps each child collection to its parent node or _root; collections that are empty and
        /// not observable are not recorded.
        /// </summary>
        readonly IDictionary<IEnumerable,object> _parentDictionary=new Dictionary<IEnumerable,object>();
        /// <summary>
        /// Holds the last known contents of each observable collection, used on Reset to know which
        /// items to remove; its keys are also exactly the subscribed collections.
        /// </summary>
        readonly IDictionary<IEnumerable,T[]> _snapshotDictionary=new Dictionary<IEnumerable,T[]>();
        /// <summary>
        /// Maps each listed item to the collection holding it; Add throws if one item object is
        /// reached twice.
        /// </summary>
        readonly IDictionary<T,IEnumerable> _hostDictionary=new Dictionary<T,IEnumerable>();
        /// <summary>
        /// Maps each parent (an item or _root) to the count of all its listed descendants, not only
        /// its direct children; a missing key means zero.
        /// </summary>
        readonly IDictionary<object,int> _childrenCountDictionary=new Dictionary<object,int>();

        /// <summary>
        /// Collects inserts in a private list and applies them to the bulk collection in one call
        /// on Dispose, either as a Reset of the whole content or as an insert at position 0.
        /// </summary>
        class ItemsModifier:IDisposable {
            readonly BulkObservableCollection<T> _collection;
            readonly List<T> _insertedItems;
            bool _reset;

            public ItemsModifier(BulkObservableCollection<T> collection) {
                Guard.ArgumentIsNotNull(collection);

                _collection=collection;
                _insertedItems=new List<T>();
            }

            public bool IsDisposed { get; private set; }

            public void Insert(int index,T item) {
                _insertedItems.Insert(index,item);
            }

            public void Reset() {
                _reset=true;
            }

            public void Dispose() {
                if(_reset) {
                    _collection.Reset(_insertedItems);
                }
                else {
                    // Without a Reset, the buffered items go in at the front, which fits the
                    // constructor, where the list starts empty.
                    _collection.Insert(0,_insertedItems);
                }
                _insertedItems.Clear();
                IsDisposed = true;
            }
        }

        ItemsModifier _initializeItemsModifier;

        public TreeModelFlatProjection(ITreeModel treeModel)
        :base(new BulkObservableCollection<T>()) {
            Guard.ArgumentIsNotNull(treeModel);
            // Both are zero for a new instance.
            Guard.Assert(Items.Count==GetChildrenCount(_root));

            _treeModelCollectionChangedHandler=OnTreeModelCollectionChanged;
            SourceTreeModel=treeModel;
            // While this modifier is not disposed, Insert buffers items instead of touching Items,
            // so the initial fill is a single bulk insert.
            using(_initializeItemsModifier = new ItemsModifier((BulkObservableCollection<T>)Items)) {
                Insert(0,SourceTreeModel.Roots,_root);
            }

            ((INotifyCollectionChanged)Items).CollectionChanged+=OnCollectionChanged;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        static readonly ComponentTracer Tracer=ComponentTracer.Get(NorveVia.UI.Core.Log.CoreTraceComponents.Controls);

        public ITreeModel SourceTreeModel { get; }

        public void DetachFromSourceTreeModel() {
            // Only observable collections have snapshots, so this unsubscribes every collection
            // that was subscribed; the dictionaries are left as they are.
            foreach(var collection in _snapshotDictionary.Keys.Cast<INotifyCollectionChanged>()) {
                collection.CollectionChanged-=_treeModelCollectionChangedHandler;
            }
        }

        int Insert(int index,IEnumerable children,object parent) {
            var observableCollection=children as INotifyCollectionChanged;
            if(observableCollection!=null) {
                observableCollection.CollectionChanged+=_treeModelCollectionChangedHandler;
                _snapshotDictionary.Add(children,children.Cast<T>().ToArray());
            }

            // Each child returns the position after its own subtree, so the fold ends at index
            // plus the total inserted. For example, starting at 3 with two children having 2 and 0
            // descendants, the fold ends at 3+3+1=7, so insertCount is 4.
            var insertCount=children.Cast<T>().Aggregate(index,(i,child) => Insert(i,child,children))-index;
            // An empty collection that is not observable cannot change, so it is not tracked.
            if(insertCount!=0||observableCollection!=null) {
                _parentDictionary.Add(children,parent);
            }

            // Only a positive count is stored, and Add throws if the parent already has one.
            SetChildrenCount(parent,insertCount);
            return insertCount+index;
        }

        int Remove(int index,IEnumerable children,object parent) {
            if(children is INotifyCollectionChanged observableCollection) {
                observableCollection.CollectionChanged-=_treeModelCollectionChangedHandler;
                _snapshotDictionary.Remove(children);
            }

            _parentDictionary.Remove(children);
            _childrenCountDictionary.Remove(parent);

            // All children are removed at the same index, since each removal shifts the next
            // sibling into that position; the sum is the total removed.
            return children.Cast<T>().Sum(child => Remove(index,child));
        }

        int Insert(int index,T item,IEnumerable itemHost) {
            // While an ItemsModifier is open, the item is buffered at the same position instead.
            if(_initializeItemsModifier.IsDisposed) {
                Items.Insert(index,item);
            }
            else {
                _initializeItemsModifier.Insert(index,item);
            }

            _hostDictionary.Add(item,itemHost);

            // The item's own children follow it from index+1, and the return value is the position
            // after its whole subtree.
            return Insert(index+1,SourceTreeModel.GetChildren(item),item);
        }

        int Remove(int index,T item) {
            // While a modifier is open, which happens on the roots Reset path, the list is left
            // alone because the pending Reset replaces it whole.
            if(_initializeItemsModifier.IsDisposed) {
                Items.RemoveAt(index);
            }
            _hostDictionary.Remove(item);

            // Counts the item plus all of its descendants.
            return 1+Remove(index,SourceTreeModel.GetChildren(item),item);
        }

        /// <summary>
        /// Maps slot index of host to a flat position: the host's start (0 for the roots, otherwise
        /// one past its parent's position), plus index, plus the descendant counts of the first
        /// index children. For roots A (with 2 descendants), B and C, index 2 gives 0+2+2=4, which
        /// is where C sits.
        /// </summary>
        int IndexOf(IEnumerable host,int index=0) {
            var parent=_parentDictionary[host];

            // The parent's position comes from the other overload, which recurses up through the
            // parent's host collection to the roots.
            var indexOfParent=parent==_root ? 0 : 1+IndexOf(_hostDictionary[(T)parent],parent);

            if(index==0) return indexOfParent;

            var additionToIndex=index;
            // With a single entry in the count table, the siblings are treated as having no
            // descendants and the sum is skipped.
            if(_childrenCountDictionary.Count!=1) {
                var i=0;
                foreach(var child in host) {
                    if(i>=index) {
                        break;
                    }
                    additionToIndex+=GetChildrenCount(child);
                    i++;
                }
            }

            return indexOfParent+additionToIndex;
        }

        /// <summary>
        /// Gives the flat position of item, matched by reference: each earlier sibling takes one
        /// place plus its descendants, added to the host's start.
        /// </summary>
        int IndexOf(IEnumerable host,object item) {
            var additionToIndex=0;
            if(_childrenCountDictionary.Count!=1) {
                foreach(var child in host) {
                    if(child==item) {
                        break;
                    }
                    additionToIndex+=1+GetChildrenCount(child);
                }
            }
            else {
                foreach(var child in host) {
                    if(child==item) {
                        break;
                    }
                    additionToIndex++;
                }
            }

            return IndexOf(host)+additionToIndex;
        }

        /// <summary>
        /// Adds delta to the descendant count of parent and of each ancestor up to _root, stepping
        /// from a node to its host collection and from that collection to its parent.
        /// </summary>
        void OnChildrenCountChanged(object parent,int delta) {
            if(delta!=0) {
                do {
                    AddCountToChildren(parent,delta);

                    if(parent==_root) {
                        break;
                    }

                    parent=_parentDictionary[_hostDictionary[(T)parent]];
                }
                while(true);

                // Count is announced only when the size changed, while Item[] is raised in every
                // case.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            }
                                    
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        }

        void OnTreeModelCollectionChanged(object sender,NotifyCollectionChangedEventArgs eventArgs) {
            var collection=(IEnumerable)sender;
            // Events from collections that are no longer tracked are ignored.
            if(!_parentDictionary.ContainsKey(collection)) {
                return;
            }

            int deltaCount;
            int index;
            switch(eventArgs.Action) {
                case NotifyCollectionChangedAction.Add:
                    // The event arrives after the change, but only the children before the
                    // starting index are summed, and those are unchanged.
                    index=IndexOf(collection,eventArgs.NewStartingIndex);
                    // Inserts run one after another from the start position; subtracting that
                    // position leaves the number of added items, subtrees included.
                    deltaCount=eventArgs.NewItems.Cast<object>().Aggregate(index,(acc,t) => Insert(acc,(T)t,collection));
                    deltaCount-=index;
                    break;

                case NotifyCollectionChangedAction.Remove:
                    index=IndexOf(collection,eventArgs.OldStartingIndex);
                    // Each removed item sits at the same index in turn, so the fold yields minus
                    // the total removed.
                    deltaCount=eventArgs.OldItems.Cast<T>().Aggregate(0,(acc,t) => acc-Remove(index,t));
                    break;

                case NotifyCollectionChangedAction.Reset:
                    var oldItems=_snapshotDictionary[collection];
                    // A reset that leaves the same objects in the same order changes nothing.
                    if(collection.Cast<object>().SequenceEqual(oldItems,new IdentityEqualityComparer())) {
                        return;
                    }

                    index=IndexOf(collection);

                    // Position 0 occurs only for the roots collection, whose subtree is the whole
                    // list, so it is rebuilt through a modifier and replaced by one Reset instead
                    // of item by item.
                    if(index==0) {
                        using(_initializeItemsModifier = new ItemsModifier((BulkObservableCollection<T>)Items)) {
                            deltaCount=oldItems.Aggregate(0,(acc,t) => acc-Remove(index,t));
                            deltaCount+=collection.Cast<object>().Aggregate(index,(acc,t) => Insert(acc,(T)t,collection));

                            _initializeItemsModifier.Reset();
                        }
                    }
                    else {
                        deltaCount=oldItems.Aggregate(0,(acc,t) => acc-Remove(index,t));
                        deltaCount+=collection.Cast<object>().Aggregate(index,(acc,t) => Insert(acc,(T)t,collection));
                    }
                    // The removal sum is negative and the insert fold ended at index plus the
                    // inserted total, so subtracting index leaves the net change.
                    deltaCount-=index;

                    break;

                default:
                    throw new NotSupportedException();
            }

            // Refreshes the snapshot for the next Reset.
            _snapshotDictionary[collection]=collection.Cast<T>().ToArray();
            // Ancestor counts are adjusted only after the list edits, so the IndexOf calls above
            // used the counts from before this change.
            OnChildrenCountChanged(_parentDictionary[collection],deltaCount);
        }

        void OnCollectionChanged(object sender,NotifyCollectionChangedEventArgs eventArgs) {
            CollectionChanged?.Invoke(this,eventArgs);
        }

        void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            PropertyChanged?.Invoke(this,eventArgs);
        }

        int GetChildrenCount(object collection) {
            if(_childrenCountDictionary.TryGetValue(collection,out var childrenCount)) {
                return childrenCount;
            }

            return 0;
        }

        void SetChildrenCount(object collection,int count) {
            if(count>0) {
                _childrenCountDictionary.Add(collection,count);
            }
        }

        void AddCountToChildren(object collection,int count) {
            // A zero change returns early, so it never creates an entry.
            if(count==0) return;

            if(_childrenCountDictionary.TryGetValue(collection,out var currentCount)) {
                _childrenCountDictionary[collection]=currentCount+count;
            }
            else {
                _childrenCountDictionary.Add(collection,count);
            }
        }
    }
}
