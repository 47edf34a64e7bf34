/*
 * Merges several tree models into one: the roots are the concatenation of every model's roots, and
 * each node's children come from the model that supplied that node. On construction every node is
 * walked, and its child collection is recorded under that node, wrapped in an identity projection.
 * Each observable collection is mapped back to its owning model so that later changes can be
 * routed to it. Two handlers are attached to each observable collection, one before and one after
 * the wrapper or concatenation over it is built. Added items are therefore registered before later
 * subscribers see them, and removed items are unregistered only after earlier subscribers have
 * run. Change kinds other than Add and Remove throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using NorveVia.UI.Core;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Log;
using NorveVia.UI.Framework.Mvvm;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel {
    using IEnumerable=System.Collections.IEnumerable;

    public sealed class TreeModelConcatenation : BaseViewModel, ITreeModel {
        readonly NotifyCollectionChangedEventHandler _beforeCollectionChangedHandler;
        readonly NotifyCollectionChangedEventHandler _afterCollectionChangedHandler;
        /// <summary>
        /// Maps each observable collection, root or child, to the model that owns it; Add throws if
        /// the same collection instance is met twice.
        /// </summary>
        readonly IDictionary<INotifyCollectionChanged,ITreeModel> _treeModelDictionary=new Dictionary<INotifyCollectionChanged,ITreeModel>();
        /// <summary>
        /// Maps each node to its wrapped children, keyed with IdentityEqualityComparer; a node
        /// object can be registered only once across all models.
        /// </summary>
        readonly IDictionary<object,CollectionSelectProjection<object,object>> _childrenDictionary=
            new Dictionary<object,CollectionSelectProjection<object,object>>(new IdentityEqualityComparer());
        IEnumerable _roots;

        public TreeModelConcatenation(IEnumerable<ITreeModel> treeModels) {
            Guard.ArgumentIsNotNull(treeModels);

            _beforeCollectionChangedHandler=OnBeforeCollectionChanged;
            _afterCollectionChangedHandler=OnAfterCollectionChanged;

            RegisterRootCollection(treeModels);
        }

        public IEnumerable Roots {
            get {
                // _roots is set during construction, so this guard can fail only if the getter is
                // reached before that.
                Guard.ArgumentIsNotNull(_roots);
                return _roots;
            }
            private set { _roots=value; }
        }

        public IEnumerable GetChildren(object parent) {
            Guard.ArgumentIsNotNull(parent);

            // The indexer throws KeyNotFoundException for a node that was never registered or has
            // already been unregistered.
            var children=_childrenDictionary[parent];

            Guard.ArgumentIsNotNull(children);
            
            return children;
        }

        void RegisterRootCollection(IEnumerable<ITreeModel> treeModels) {
            foreach(var treeModel in treeModels) {
                // Roots are registered depth-first, so every descendant is in the dictionary
                // before the roots concatenation exists.
                foreach(var root in treeModel.Roots) {
                    Register(root,treeModel);
                }

                if(!(treeModel.Roots is INotifyCollectionChanged observableCollection)) {
                    continue;
                }

                // The before handler is attached here, ahead of building the concatenation below,
                // so on an Add it runs before handlers subscribed later and new roots are already
                // registered when those see them.
                observableCollection.CollectionChanged+=_beforeCollectionChangedHandler;
                _treeModelDictionary.Add(observableCollection,treeModel);
            }

            Roots=new CollectionsConcatenation<object>(treeModels.Select(treeModel => treeModel.Roots
                ));
            // The after handler is attached only once the concatenation exists, so on a Remove it
            // runs after the handlers attached before it, and removed nodes stay registered while
            // those run.
            foreach(var collection in treeModels.Select(treeModel => treeModel.Roots).OfType<INotifyCollectionChanged>(
                )) {
                collection.CollectionChanged+=_afterCollectionChangedHandler;
            }
        }

        void OnBeforeCollectionChanged(object sender,NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs) {
            // The sender is used as the dictionary key; an unmapped sender makes this lookup
            // throw.
            var treeModel=_treeModelDictionary[sender as INotifyCollectionChanged];

            switch(notifyCollectionChangedEventArgs.Action) {
                case NotifyCollectionChangedAction.Add:
                    foreach(var item in notifyCollectionChangedEventArgs.NewItems) {
                        Register(item,treeModel);
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Removals are left to the after handler.
                    break;

                default:
                    // Replace, Move and Reset are not handled.
                    throw new NotSupportedException();
            }
        }

        void OnAfterCollectionChanged(object sender,NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs) {
            var treeModel=_treeModelDictionary[sender as INotifyCollectionChanged];

            switch(notifyCollectionChangedEventArgs.Action) {
                case NotifyCollectionChangedAction.Add:
                    // Additions were already registered by the before handler.
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach(var item in notifyCollectionChangedEventArgs.OldItems) {
                        Unregister(item,treeModel);
                    }

                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        void Register(object item,ITreeModel treeModel) {
            // Children are registered before the node itself, so a whole subtree is present before
            // its parent's entry appears.
            var children=treeModel.GetChildren(item);
            foreach(var child in children) {
                Register(child,treeModel);
            }

            var observableCollection=children as INotifyCollectionChanged;
            if(observableCollection!=null) {
                observableCollection.CollectionChanged+=_beforeCollectionChangedHandler;
                _treeModelDictionary.Add(observableCollection,treeModel);
            }

            // The projection wraps the live children; the before handler is attached above, before
            // the wrapper is made, and the after handler below, after it.
            var childrenProjection=new CollectionSelectProjection<object,object>(children,@object => @object);

            // Checked explicitly so that the exception names the duplicate key and its type; the
            // same object appearing twice, within one model or across models, stops registration
            // here.
            if(_childrenDictionary.ContainsKey(item)) throw new ArgumentException($"An item with the same key has already been added. Key='{item}' ({item?.GetType(
                            ).Name})");
            _childrenDictionary.Add(item,childrenProjection);

            if(observableCollection!=null) {
                observableCollection.CollectionChanged+=_afterCollectionChangedHandler;
            }
        }

        void Unregister(object item,ITreeModel treeModel) {
            // The node's entry goes first; a node that was never registered throws
            // ArgumentOutOfRangeException.
            if(!_childrenDictionary.Remove(item)) {
                throw new ArgumentOutOfRangeException();
            }

            // Children are asked of the model again, so the subtree unregistered is whatever the
            // model returns for the node now.
            var children=treeModel.GetChildren(item);
            foreach(var child in children) {
                Unregister(child,treeModel);
            }

            if(!(children is INotifyCollectionChanged observableCollection)) {
                return;
            }

            // An observable child collection must have been mapped in Register; otherwise this
            // throws.
            if(!_treeModelDictionary.Remove(observableCollection)) {
                throw new ArgumentOutOfRangeException();
            }

            observableCollection.CollectionChanged-=_beforeCollectionChangedHandler;
            observableCollection.CollectionChanged-=_afterCollectionChangedHandler;
        }
    }
}
