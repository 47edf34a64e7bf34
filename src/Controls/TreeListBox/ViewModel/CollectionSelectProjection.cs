/*
 * Keeps a read-only list whose items are the results of a selector run over each item of a source
 * collection, in the same order. The constructor copies the source and maps every item through the
 * selector into the inner ObservableCollection. If the source raises collection-change
 * notifications, it also subscribes, so that Add, Remove and Reset on the source are repeated at
 * the same positions, and any other action throws NotSupportedException. The subscription lasts
 * until Unsubscribe is called, and each instance traces its activity under its own ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Log;
using NorveVia.UI.Framework.Log.InterpolatedStringHandlers;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel
{
    public sealed class CollectionSelectProjection<TIn, TOut> : ReadOnlyObservableCollection<TOut>
    {
        /// <summary>
        /// Null when the source raises no change notifications; the projection is then a one-time
        /// copy that never updates.
        /// </summary>
        private readonly INotifyCollectionChanged? _collection;
        private readonly Func<TIn, TOut> _selector;
        /// <summary>
        /// Tags every trace line written by this instance.
        /// </summary>
        private readonly int _id = Utils.GetNextId();

        public CollectionSelectProjection(IEnumerable collection, Func<TIn, TOut> selector)
            : base(new ObservableCollection<TOut>())
        {
            Guard.ArgumentIsNotNull(collection, nameof(collection));
            Guard.ArgumentIsNotNull(selector, nameof(selector));

            // The source is copied to an array first, so it is enumerated once; the later Cast to
            // TIn throws InvalidCastException for any item that is not a TIn.
            var sourceCollection = collection.Cast<object>().ToArray();
            _collection = collection as INotifyCollectionChanged;
            _selector = selector;
            var castedSourceCollection = sourceCollection.Cast<TIn>().ToArray();
            Utils.Tracer.TraceInformation($"ObservableCollection .ctor. source collection has {sourceCollection.Length} items. ID={_id}");
            // Every item goes through the selector here; an empty source leaves the list empty but
            // is still subscribed to below.
            InsertRange(0, castedSourceCollection);

            if (_collection is not null)
            {
                Utils.Tracer.TraceInformation($"ObservableCollection _collection.CollectionChanged += OnCollectionChanged; Items.Count={Items.Count} TIn={typeof(TIn).Name}, TOut={typeof(TOut).Name}  ID={_id}");
                _collection.CollectionChanged += OnCollectionChanged;
            }
        }

        /// <summary>
        /// Detaches from the source's CollectionChanged event; until this is called the source
        /// keeps a reference to this projection and goes on updating it. With a non-observable
        /// source it does nothing.
        /// </summary>
        public void Unsubscribe()
        {
            if (_collection is not null)
            {
                Utils.Tracer.TraceInformation($"ObservableCollection _collection.CollectionChanged -= OnCollectionChanged; Items.Count={Items.Count} TIn={typeof(TIn).Name} TOut={typeof(TOut).Name}  ID={_id}");
                _collection.CollectionChanged -= OnCollectionChanged;
            }
        }

        /// <summary>
        /// Adds tracing around subscription to the base event and otherwise passes it through
        /// unchanged.
        /// </summary>
        protected override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                Utils.Tracer.TraceInformation($"ObservableCollection CollectionChanged += {value}; Items.Count={Items.Count} TIn='{typeof(TIn).Name}', TOut={typeof(TOut).Name} ID={_id}");
                base.CollectionChanged += value;
            }
            remove
            {
                Utils.Tracer.TraceInformation($"ObservableCollection CollectionChanged -= {value}; Items.Count={Items.Count} TIn='{typeof(TIn).Name}', TOut={typeof(TOut).Name} ID={_id}");
                base.CollectionChanged -= value;
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            Utils.Tracer.TraceInformation($"ObservableCollection.OnCollectionChanged([ Action={args.Action}, OldStartingIndex={args.OldStartingIndex}, OldItems.Count='{args.OldItems?.Count}', NewStartingIndex={args.NewStartingIndex}, NewItems.Count='{args.NewItems?.Count}' ]). Items.Count={Items.Count} TIn={typeof(TIn).Name}, TOut={typeof(TOut).Name} ID={_id}");
            base.OnCollectionChanged(args);
        }

        /// <summary>
        /// Repeats a source change at the same index, since both lists hold one item per source
        /// item in the same order.
        /// </summary>
        private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
        {
            Utils.Tracer.TraceInformation($"ObservableCollection _collection.OnCollectionChanged({sender}, [ Action={args.Action}, OldStartingIndex={args.OldStartingIndex}, OldItems.Count='{args.OldItems?.Count}', NewStartingIndex={args.NewStartingIndex}, NewItems.Count='{args.NewItems?.Count}' ]). Items.Count={Items.Count} TIn={typeof(TIn).Name} TOut={typeof(TOut).Name} ID={_id}");
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    Guard.IsNotNull(args.NewItems, $"{nameof(args.NewItems)} property is null during Add action");
                    InsertRange(args.NewStartingIndex, args.NewItems!.Cast<TIn>());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    Guard.IsNotNull(args.OldItems, $"{nameof(args.OldItems)} property is null during Remove action");
                    // RemoveAt is repeated at one index because each removal moves the next old
                    // item down into that slot; for example, removing 2 items at index 3 removes
                    // index 3 twice.
                    for (var i = 0; i < args.OldItems!.Count; i++)
                    {
                        Items.RemoveAt(args.OldStartingIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset empties the list, then fills it again from the items the source still
                    // holds.
                    while (Items.Count > 0)
                    {
                        Items.RemoveAt(0);
                    }
                    // _collection is non-null here because this handler is only attached when it
                    // is; the selector runs again, so fresh TOut values are produced for all
                    // items.
                    InsertRange(0, ((IEnumerable)_collection!).Cast<TIn>());
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        private void InsertRange(int startingIndex, IEnumerable<TIn> items)
        {
            var currentIndex = startingIndex;
            // The selector runs lazily as each item is inserted, and each result goes one slot
            // after the previous one; for example, startingIndex 2 with three items fills indexes
            // 2, 3 and 4 and logs 3 inserted.
            foreach (var itemToBeInserted in items.Select(_selector))
            {
                Items.Insert(currentIndex, itemToBeInserted);
                currentIndex++;
            }
            Utils.Tracer.TraceInformation($"ObservableCollection.InsertRange({startingIndex}, ...). Inserted {currentIndex - startingIndex} items. Items.Count={Items.Count} TIn='{typeof(TIn).Name}', TOut={typeof(TOut).Name} ID={_id}");
        }
    }
}
