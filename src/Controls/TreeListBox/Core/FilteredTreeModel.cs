/*
 * Wraps a source tree model in a filtered projection that shows items whose displayed values, or
 * values from extra filter sources, contain the search text, ignoring case. On construction it
 * subscribes recursively to every collection and item in the source tree. Item property changes
 * then invalidate that item's cached values in DisplayedDataStorage, and removals are passed to
 * the filter sources on a background task. Matches found through filter sources are cached per
 * item for GetMatchedValuesForItem, and Refresh clears that cache before filtering again.
 * DetachFromSourceTreeModel undoes the subscriptions and resets the sources.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Mvvm;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core.Filter;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core {
  public sealed class FilteredTreeModel : BaseViewModel, ITreeModel, ITreeModelProjection {
    /// <summary>
    /// The handlers are created once, so the same delegate is used for both += and -=.
    /// </summary>
    private readonly NotifyCollectionChangedEventHandler _collectionChangedEventHandler;
    private readonly PropertyChangedEventHandler _itemPropertyChangedEventHandler;
    private readonly DisplayedDataStorage _displayedDataStorage;
    private readonly TreeModelWhereProjection<object> _treeModel;
    /// <summary>
    /// For each item, the (source name, value) pairs that matched; Predicate and
    /// GetMatchedValuesForItem fill it and Refresh clears it.
    /// </summary>
    private readonly ConcurrentDictionary<object, KeyValuePair<string, string>[]> _filteredValuesCache = new ConcurrentDictionary<object, KeyValuePair<string, string>[]>();

    public FilteredTreeModel(ITreeModel treeModel, DisplayedDataStorage displayedDataStorage, FilterOptions filterOptions) {
      Guard.ArgumentIsNotNull(treeModel);
      Guard.ArgumentIsNotNull(displayedDataStorage);
      Guard.ArgumentIsNotNull(filterOptions);

      _collectionChangedEventHandler = OnCollectionChanged;
      _itemPropertyChangedEventHandler = OnItemPropertyChanged;

      SourceTreeModel = treeModel;
      _displayedDataStorage = displayedDataStorage;

      FilterOptions = filterOptions;

      // Subscriptions are set up before the projection that uses Predicate is built.
      RegisterCollection(SourceTreeModel.Roots);

      _treeModel = SourceTreeModel.Where<object>(Predicate);
    }

    public FilterOptions FilterOptions { get; }

    public IEnumerable Roots {
      get {
        var res = _treeModel.Roots;
        Guard.ArgumentIsNotNull(res, null, "value");
        return res;
      }
    }

    public IEnumerable GetChildren(object parent) {
      Guard.ArgumentIsNotNull(parent);
      var res = _treeModel.GetChildren(parent);
      Guard.ArgumentIsNotNull(res, null, "children");
      return res;
    }

    public void Refresh() {
      _filteredValuesCache.Clear();
      _treeModel.Refresh();
    }

    internal KeyValuePair<string, string>[] GetMatchedValuesForItem(object item) {
      if (string.IsNullOrEmpty(FilterOptions.SearchText))
        return null;

      var filterSources = FilterOptions.FilterSources;
      // A result stored by Predicate is reused; otherwise the sources are searched now and the
      // result is cached, keeping at most MaxMatchedResultsCount pairs (1 by default).
      return filterSources == null
               ? null
               : _filteredValuesCache.GetOrAdd(item,
                                               itemKey =>
                                               FilterBySources(filterSources, itemKey)
                                                 .Take(FilterOptions.MaxMatchedResultsCount)
                                                 .ToArray());
    }

    public ITreeModel SourceTreeModel { get; private set; }

    public void DetachFromSourceTreeModel() {
      UnregisterCollection(SourceTreeModel.Roots);
      _treeModel.DetachFromSourceTreeModel();
      ResetFilterSources();
    }

    private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) {
      _displayedDataStorage.ItemChanged(sender);
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs) {
      // Only Add and Remove are handled; Reset, Replace or Move throws NotSupportedException.
      switch (notifyCollectionChangedEventArgs.Action) {
        case NotifyCollectionChangedAction.Add:
          foreach (object newItem in notifyCollectionChangedEventArgs.NewItems) {
            SubscribeToPropertyChangedEvent(newItem);
          }
          break;
        case NotifyCollectionChangedAction.Remove:
          foreach (object removedItem in notifyCollectionChangedEventArgs.OldItems) {
            UnsubscribeFromPropertyChangedEvent(removedItem);
          }
          break;
        default:
          throw new NotSupportedException();
      }

      if (notifyCollectionChangedEventArgs.OldItems?.Count > 0)
        NotifyFilterSourcesOnItemsRemoved(notifyCollectionChangedEventArgs.OldItems);
    }

    private void NotifyFilterSourcesOnItemsRemoved(ICollection removedItems) {
      var filterSources = FilterOptions.FilterSources;
      if (filterSources != null) {
        // Sources are notified on a pool thread and the caller does not wait, so OnItemsRemoved
        // can run while the tree keeps changing.
        Task.Factory.StartNew(() => {
          foreach (var fs in filterSources) {
            fs.OnItemsRemoved(removedItems);
          }
        });
      }
    }

    private void ResetFilterSources() {
      var filterSources = FilterOptions.FilterSources;
      if (filterSources != null) {
        Task.Factory.StartNew(() => {
          foreach (var fs in filterSources) {
            fs.Reset();
          }
        });
      }
    }

    private void RegisterCollection(IEnumerable collection) {
      var c = collection as INotifyCollectionChanged;
      if (c != null) {
        c.CollectionChanged += _collectionChangedEventHandler;
      }

      // Subscribing to an item also registers its children collection, so the recursion covers the
      // whole subtree.
      foreach (object item in collection) {
        SubscribeToPropertyChangedEvent(item);
      }
    }

    private void UnregisterCollection(IEnumerable collection) {
      var c = collection as INotifyCollectionChanged;
      if (c != null) {
        c.CollectionChanged -= _collectionChangedEventHandler;
      }

      foreach (object item in collection) {
        UnsubscribeFromPropertyChangedEvent(item);
      }
    }

    private void SubscribeToPropertyChangedEvent(object item) {
      var notify = item as INotifyPropertyChanged;
      if (notify != null) {
        notify.PropertyChanged += _itemPropertyChangedEventHandler;
      }

      RegisterCollection(SourceTreeModel.GetChildren(item));
    }

    private void UnsubscribeFromPropertyChangedEvent(object item) {
      var notify = item as INotifyPropertyChanged;
      if (notify != null) {
        notify.PropertyChanged -= _itemPropertyChangedEventHandler;
      }

      UnregisterCollection(SourceTreeModel.GetChildren(item));
    }

    private bool Predicate(object item) {
      // With empty search text, every item passes.
      if (string.IsNullOrEmpty(FilterOptions.SearchText))
        return true;

      // Displayed values are tried first, and filter sources are queried only when none of them
      // match.
      var filterValues = _displayedDataStorage.GetFilterValues(item, FilterOptions.PropertyNames);
      bool anyMatches = filterValues.Any(ContentPredicate);
      if (anyMatches)
        return true;

      var filterSources = FilterOptions.FilterSources;
      if (filterSources != null) {
        KeyValuePair<string, string>[] values = FilterBySources(filterSources, item)
          .Take(FilterOptions.MaxMatchedResultsCount)
          .ToArray();
        anyMatches = values.Any();
        // The result is stored even when empty, so GetMatchedValuesForItem reuses it instead of
        // searching again.
        _filteredValuesCache[item] = values;
      }
      return anyMatches;
    }

    private IEnumerable<KeyValuePair<string, string>> FilterBySources(IEnumerable<FilterSource> filterSources, object item) {
      foreach (var fs in filterSources) {
        string name = null;
        foreach (var value in fs.GetValues(item)) {
          if (ContentPredicate(value)) {
            // Every pair from one source carries that source's name. Because pairs are yielded
            // lazily, Take stops the search early, so with MaxMatchedResultsCount 1 only the first
            // match is produced.
            name = name ?? fs.Name;
            yield return new KeyValuePair<string, string>(name, value);
          }
        }
      }
    }

    /// <summary>
    /// This is an ordinal substring test that ignores case, so "Report.PDF" matches "pdf"; a null
    /// value gives a null index, and null &gt;= 0 is false.
    /// </summary>
    bool ContentPredicate(string value) => value?.IndexOf(FilterOptions.SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
  }
}
