/*
 * Builds the chain of tree models a TreeListBox reads from and exposes the result as one sorted
 * tree model. Depending on the constructor and flags, the source may be wrapped in a projection
 * that passes only add and remove notifications, then a FilteredTreeModel, then a sort stage. A
 * TreeItemProjection at the end holds the visible tree items and their expanded state. Roots,
 * GetChildren, expand and collapse go to the item projection. Filter and Sort go to their stages
 * and are ignored with a trace warning when that stage was not built.
 */
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;
using NorveVia.UI.Core;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Mvvm;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;







namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core
{
  public sealed class TreeListBoxProjection : BaseViewModel, ISortedTreeModel
  {
    private readonly FilteredTreeModel _filteredTreeModel;
    private readonly ISortedTreeModel _sortedTreeModel;
    private readonly TreeItemProjection _treeItemProjection;
    /// <summary>
    /// The add/remove-only wrapper built around the source, kept here so it can be detached. It is
    /// null when the item projection or sort stage reads the source directly.
    /// </summary>
    private readonly ITreeModelProjection _projectionToDetachFrom;

    /// <summary>
    /// Builds no filter stage, so Filter on this instance only traces a warning. With sorting on, a
    /// source that already sorts is used as it is; otherwise the source is wrapped and then sorted
    /// with a CustomSortComparer. With sorting off, the item projection reads the source directly
    /// and Sort is ignored.
    /// </summary>
    public TreeListBoxProjection( ITreeModel treeModel, bool isSortingEnabled )
    {
      Guard.ArgumentIsNotNull( treeModel, nameof( treeModel ) );

      SourceTreeModel = treeModel;

      if( isSortingEnabled )
      {
        if( treeModel is ISortedTreeModel sortedTreeModel )
        {
          _sortedTreeModel = sortedTreeModel;

          _treeItemProjection = new TreeItemProjection( _sortedTreeModel );
        }
        else
        {
          _projectionToDetachFrom = new TreeModelProjectionWithAddRemoveNotificationsOnly( treeModel );
          _sortedTreeModel = new AttachedSortedTreeModel( (ITreeModel)_projectionToDetachFrom, new CustomSortComparer() );

          _treeItemProjection = new TreeItemProjection( _sortedTreeModel );
        }
      }
      else
      {
        _treeItemProjection = new TreeItemProjection( treeModel );
      }
    }

    /// <summary>
    /// Always builds a filter stage over an add/remove-only wrapper. With sorting on and a source
    /// that already sorts, the filter runs over that sorted source and Sort is passed on to the
    /// source. Otherwise, with sorting on, the order is source, wrapper, filter, new sort stage,
    /// items, so sorting applies only to the items that pass the filter.
    /// </summary>
    public TreeListBoxProjection( ITreeModel treeModel, DisplayedDataStorage displayedDataStorage, FilterOptions filterOptions, bool isSortingEnabled )
    {
      Guard.ArgumentIsNotNull( treeModel, nameof( treeModel ) );
      Guard.ArgumentIsNotNull( displayedDataStorage, nameof( displayedDataStorage ) );
      Guard.ArgumentIsNotNull( filterOptions, nameof( filterOptions ) );

      if( isSortingEnabled )
      {
        if( treeModel is ISortedTreeModel sortedTreeModel )
        {
          _sortedTreeModel = sortedTreeModel;

          _projectionToDetachFrom = new TreeModelProjectionWithAddRemoveNotificationsOnly( sortedTreeModel );
          _filteredTreeModel = new FilteredTreeModel( (ITreeModel)_projectionToDetachFrom, displayedDataStorage, filterOptions );

          _treeItemProjection = new TreeItemProjection( _filteredTreeModel );
        }
        else
        {
          _projectionToDetachFrom = new TreeModelProjectionWithAddRemoveNotificationsOnly( treeModel );
          _filteredTreeModel = new FilteredTreeModel( (ITreeModel)_projectionToDetachFrom, displayedDataStorage, filterOptions );
          _sortedTreeModel = new AttachedSortedTreeModel( _filteredTreeModel, new CustomSortComparer() );

          _treeItemProjection = new TreeItemProjection( _sortedTreeModel );
        }
      }
      else
      {
        _projectionToDetachFrom = new TreeModelProjectionWithAddRemoveNotificationsOnly( treeModel );
        _filteredTreeModel = new FilteredTreeModel( (ITreeModel)_projectionToDetachFrom, displayedDataStorage, filterOptions );

        _treeItemProjection = new TreeItemProjection( _filteredTreeModel );
      }
    }

    #region ITreeModelProjection

    public ITreeModel SourceTreeModel { get; private set; }

    public IEnumerable Roots
    {
      get
      {
        var value = _treeItemProjection.Roots;
        Guard.ArgumentIsNotNull( value, nameof( value ) );

        return value;
      }
    }

    public IEnumerable GetChildren( object parent )
    {
      Guard.ArgumentIsNotNull( parent, nameof( parent ) );

      var children = _treeItemProjection.GetChildren( parent );
      Guard.ArgumentIsNotNull( children, nameof( children ) );

      return children;
    }

    #endregion

    #region IFilteredTreeModel

    /// <summary>
    /// The first non-empty search text expands every tree item and then keeps new items expanded,
    /// so items revealed by the refresh come up expanded. Typing "a" and then "ab" expands all only
    /// on "a", because the flag is already set when "ab" arrives. Clearing the text turns the flag
    /// off. The refresh runs only after the flags are set.
    /// </summary>
    public void Filter()
    {
      if( _filteredTreeModel == null )
      {
        Trace.TraceWarning( "Trying to filter projection which can't filter, ignore" );
        return;
      }

      if( string.IsNullOrEmpty( _filteredTreeModel.FilterOptions.SearchText ) )
      {
        _treeItemProjection.ForceExpandNewTreeItems = false;        
      }
      else if( !_treeItemProjection.ForceExpandNewTreeItems )
      {
        _treeItemProjection.ExpandAll();
        _treeItemProjection.ForceExpandNewTreeItems = true;
      }

      _filteredTreeModel.Refresh();
    }

    #endregion

    #region ISortedTreeModel

    public void Sort( SortOptions sortOptions )
    {
      Guard.ArgumentIsNotNull( sortOptions, nameof( sortOptions ) );

      if( _sortedTreeModel == null )
      {
        Trace.TraceWarning( "Trying to sort projection which can't sort, ignore" );
        return;
      }

      _sortedTreeModel.Sort( sortOptions );
    }

    #endregion

    /// <summary>
    /// Without a filter stage, or when that stage returns null, the shared empty array is returned,
    /// so callers never get null.
    /// </summary>
    internal KeyValuePair<string, string>[] GetFilteredValuesForItem( object item )
    {
      return _filteredTreeModel?.GetMatchedValuesForItem( item ) ?? EmptyMatched;
    }

    /// <summary>
    /// Detaches the stages in the order filter, item projection, projection, sort. Absent stages
    /// are skipped; the item projection always exists. A source that already sorts is the
    /// caller's model, not a stage built here, so it stays attached to its own source.
    /// </summary>
    public void DetachFromSourceTreeModel()
    {
      if( _filteredTreeModel != null )
      {
        _filteredTreeModel.DetachFromSourceTreeModel();
      }

      _treeItemProjection.DetachFromSourceTreeModel();

      if( _projectionToDetachFrom != null )
      {
        _projectionToDetachFrom.DetachFromSourceTreeModel();
      }

      if( _sortedTreeModel is AttachedSortedTreeModel )
      {
        _sortedTreeModel.DetachFromSourceTreeModel();
      }
    }

    /// <summary>
    /// Walks the item projection breadth first and maps each item's value to its IsExpanded flag,
    /// comparing keys with IdentityEqualityComparer. ToDictionary throws if two items have values
    /// that are equal under that comparer. The result has the shape ApplyExpandedState takes.
    /// </summary>
    public IDictionary<object, bool> GetExpandedStateDictionary()
    {
      return _treeItemProjection.ToEnumerableAtBreadthFirst<TreeItem>().ToDictionary( treeItem => treeItem.Value,
        treeItem => treeItem.IsExpanded, new IdentityEqualityComparer() );
    }

    public void ApplyExpandedState( IDictionary<object, bool> expandedStateDictionary, CollapseMode collapseMode )
    {
      Guard.ArgumentIsNotNull( expandedStateDictionary, nameof( expandedStateDictionary ) );

      _treeItemProjection.ApplyExpandedState( expandedStateDictionary, collapseMode );
    }

    public void EnsureAvailable( object value )
    {
      _treeItemProjection.EnsureAvailable( value );
    }

    public void CollapseAll( TreeItem treeItem ) => _treeItemProjection.CollapseAll( treeItem );
    public void ExpandAll( TreeItem treeItem ) => _treeItemProjection.ExpandAll( treeItem );
    
    public void ExpandAll() => _treeItemProjection.ExpandAll();
    public void CollapseAll() => _treeItemProjection.CollapseAll();

    /// <summary>
    /// Shared zero-length result, so no empty array is allocated on each call.
    /// </summary>
    private static readonly KeyValuePair<string, string>[] EmptyMatched = new KeyValuePair<string, string>[0];
    
    /// <summary>
    /// Sort stage created by this class. Its detach only calls UnregisterRoot.
    /// </summary>
    private sealed class AttachedSortedTreeModel : SortedTreeModel
    {
      public AttachedSortedTreeModel( ITreeModel treeModel, IContextDependentComparer<SortOptions> comparer )
        : base( treeModel, comparer )
      {
      }

      public override void DetachFromSourceTreeModel()
      {
        UnregisterRoot();
      }
    }
  }
}
