using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using NorveVia.UI.Core;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Mvvm;
using NorveVia.UI.Framework.Threading.Executing;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core;

/// <summary>
/// A view model that represents tree model with sorting.
/// </summary>
public class SortedTreeModel : BaseViewModel, ISortedTreeModel
{
    private readonly Predicate<string> _isSortPropertyNamePredicate;
    private readonly NotifyCollectionChangedEventHandler _beforeCollectionViewChangedHandler;
    private readonly NotifyCollectionChangedEventHandler _afterCollectionViewChangedHandler;

    private readonly Comparer _comparer;
    private readonly object _root = new();
    /// <summary>
    /// Keys are matched by reference, so two distinct items that are equal by value still get their
    /// own child views.
    /// </summary>
    private readonly IDictionary<object, ICollectionView> _childrenDictionary =
        new Dictionary<object, ICollectionView>( new IdentityEqualityComparer() );

    /// <summary>
    /// This stays false until the first Sort call, so views created before then keep source order
    /// instead of using a comparer that has no options yet.
    /// </summary>
    private bool _isCustomSortInitialized;

    /// <summary>
    /// Initializes a new instance of the <see cref="SortedTreeModel" /> class.
    /// </summary>
    /// <param name="treeModel">The tree view model.</param>
    /// <param name="comparer">The comparer.</param>
    public SortedTreeModel( ITreeModel treeModel, IContextDependentComparer<SortOptions> comparer )
    {
        Guard.ArgumentIsNotNull( treeModel, nameof( treeModel ) );
        Guard.ArgumentIsNotNull( comparer, nameof( comparer ) );

        _isSortPropertyNamePredicate = IsSortPropertyName;
        _beforeCollectionViewChangedHandler = OnBeforeCollectionViewChanged;
        _afterCollectionViewChangedHandler = OnAfterCollectionViewChanged;
        SourceTreeModel = treeModel;
        _comparer = new Comparer( comparer );

        // The hidden root object stands for the top level, so Roots and GetChildren share one
        // lookup path.
        Register( _root );
    }

    /// <summary>
    /// Cached list of top-level nodes in the model.
    /// </summary>
    public IEnumerable Roots
    {
        get
        {
            var value = GetChildren( _root );

            Guard.ArgumentIsNotNull( value, nameof( value ) );

            return value;
        }
    }

    /// <summary>
    /// Gets the sorted collection with children of parent.
    /// </summary>
    public IEnumerable GetChildren( object parent )
    {
        Guard.ArgumentIsNotNull( parent, nameof( parent ) );

        var children = _childrenDictionary[parent];

        Guard.ArgumentIsNotNull( children, nameof( children ) );

        return children;
    }

    /// <summary>
    /// Sorts all items in the tree using new sort options.
    /// </summary>
    /// <param name="sortOptions">Sort options.</param>
    public void Sort( SortOptions sortOptions )
    {
        Guard.ArgumentIsNotNull( sortOptions, nameof( sortOptions ) );

        _comparer.SortOptions = sortOptions;

        // Refresh walks every level, so one call re-sorts the whole tree.
        Refresh( Roots );

        // This is set only after the refresh, so views registered later pick up the comparer
        // directly in CreateCollectionView.
        _isCustomSortInitialized = true;
    }

    public ITreeModel SourceTreeModel { get; }

    /// <summary>
    /// Releases a source tree model. Unsubscribes from events.
    /// </summary>
    public virtual void DetachFromSourceTreeModel()
    {
    }

    /// <summary>
    /// Unregisters root item.
    /// </summary>
    protected void UnregisterRoot()
    {
        Unregister( _root );
    }

    /// <summary>
    /// Creates a sorted collection.
    /// </summary>
    /// <param name="collection">The source collection to sort.</param>
    /// <returns>A new sorted collection.</returns>
    private ListCollectionView CreateCollectionView( IList collection )
    {
        var result = new SortedCollectionView( collection, _isSortPropertyNamePredicate );

        if ( _isCustomSortInitialized )
        {
            result.CustomSort = _comparer;
        }

        return result;
    }

    /// <summary>
    /// Called before CollectionView is changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="notifyCollectionChangedEventArgs">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
    /// <remarks>
    /// It's only called when our code (the Register-method) adds items to the collection view.
    /// And it shouldn't be called in any other case.
    /// </remarks>
    private void OnBeforeCollectionViewChanged( object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs )
    {
        // This handler is attached before the view's own handler, so new items are registered
        // before the view shows them and asks for their children.
        switch ( notifyCollectionChangedEventArgs.Action )
        {
            case NotifyCollectionChangedAction.Add:
                foreach ( var obj in notifyCollectionChangedEventArgs.NewItems )
                {
                    Register( obj );
                }

                break;

            // Nothing happens here on remove, because removal is handled after the view has
            // dropped the items.
            case NotifyCollectionChangedAction.Remove:
                break;

            default:
                // Replace, Move and Reset are not supported, and they fail loudly rather than
                // leave the dictionary out of step with the source.
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Called after CollectionView is changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="notifyCollectionChangedEventArgs">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
    /// <remarks>
    /// It's only called when our code (the Unregister-method) adds items to the collection view.
    /// And it shouldn't be called in any other case.
    /// </remarks>
    private void OnAfterCollectionViewChanged( object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs )
    {
        // This handler is attached after the view exists, so it runs after the view has removed
        // the items, and unregistering them cannot disturb the view.
        switch ( notifyCollectionChangedEventArgs.Action )
        {
            case NotifyCollectionChangedAction.Add:
                break;

            case NotifyCollectionChangedAction.Remove:
                foreach ( var obj in notifyCollectionChangedEventArgs.OldItems )
                {
                    Unregister( obj );
                }

                break;

            default:
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Fills the _childrenDictionary using recursion.
    /// </summary>
    /// <param name="item">The list item.</param>
    private void Register( object item )
    {
        // Children are registered depth-first, so every descendant has its view before this item's
        // own view is built.
        var sourceChildren = GetSourceTreeModelChildren( item );

        if ( sourceChildren is not IList children )
        {
            // A child sequence that is not a list is copied into a fixed list, which has no change
            // events and so is never tracked.
            children = sourceChildren.Cast<object>().ToList();
        }

        foreach ( var child in children )
        {
            Register( child );
        }

        //Subscribe on changes to the source collection.
        var sourceNotifier = children as INotifyCollectionChanged;

        if ( sourceNotifier != null )
        {
            // The subscription order matters: the before-handler goes on before the view is built,
            // and the after-handler goes on after it, so they run around the view's own handler.
            sourceNotifier.CollectionChanged += _beforeCollectionViewChangedHandler;
        }

        if ( _childrenDictionary.ContainsKey( item ) )
        {
            // Registering the same instance twice would break the one-to-one link between items
            // and views, so it fails.
            throw new ArgumentException( $"An item with the same key has already been added. Key='{item}' ({item.GetType().Name})" );
        }

        _childrenDictionary.Add( item, CreateCollectionView( children ) );

        if ( sourceNotifier != null )
        {
            sourceNotifier.CollectionChanged += _afterCollectionViewChangedHandler;
        }
    }

    private void Unregister( object item )
    {
        if ( _childrenDictionary.TryGetValue( item, out var children ) )
        {
            if ( children is SortedCollectionView childrenViewWithPropertyChangedEvent )
            {
                // The view stops listening to its source and to its items, so it can be collected
                // and never re-sorts a dead branch.
                childrenViewWithPropertyChangedEvent.DetachFromSourceCollection();
                childrenViewWithPropertyChangedEvent.DetachFromItems();
            }

            _childrenDictionary.Remove( item );
        }
        else
        {
            // Unregistering an item that was never registered means the tracking state is out of
            // step, so it fails instead of being ignored.
            throw new ArgumentOutOfRangeException( nameof( item ) );
        }

        var childrenToUnregister = GetSourceTreeModelChildren( item );

        foreach ( var obj in childrenToUnregister )
        {
            Unregister( obj );
        }

        //Unsubscribe from changes to the source collection.
        var sourceNotifier = childrenToUnregister as INotifyCollectionChanged;

        if ( sourceNotifier != null )
        {
            sourceNotifier.CollectionChanged -= _beforeCollectionViewChangedHandler;
            sourceNotifier.CollectionChanged -= _afterCollectionViewChangedHandler;
        }
    }

    private void Refresh( IEnumerable roots )
    {
        foreach ( var children in roots
            .Cast<object>()
            .Select( GetChildren ) )
        {
            Refresh( children );
        }

        // Every value stored in the dictionary is a ListCollectionView, so this cast holds for any
        // collection returned by GetChildren.
        var listCollectionView = ( ListCollectionView ) roots;
        if ( listCollectionView.CustomSort == null )
        {
            listCollectionView.CustomSort = _comparer;
        }
        else
        {
            // The comparer object has not changed, only its options, so the view needs an explicit
            // refresh to apply them.
            listCollectionView.Refresh();
        }
    }

    private IEnumerable GetSourceTreeModelChildren( object parent )
    {
        return parent == _root
            ? SourceTreeModel.Roots
            : SourceTreeModel.GetChildren( parent );
    }

    private bool IsSortPropertyName( string propertyName )
    {
        // No sort options means no property change can set off a re-sort.
        return _comparer.SortOptions != null && _comparer.SortOptions.SortPropertyName == propertyName;
    }

    private sealed class SortedCollectionView : ListCollectionView
    {
        private readonly NotifyCollectionChangedEventHandler _internalListChangedHandler;
        private readonly PropertyChangedEventHandler _itemPropertyChangedHandler;
        private readonly Predicate<string> _isSortPropertyNamePredicate;

        private readonly object _syncObj = new();
        private bool _isDetached;

        public SortedCollectionView( IList list, Predicate<string> isSortPropertyNamePredicate )
            : base( list )
        {
            _isSortPropertyNamePredicate = isSortPropertyNamePredicate;
            _internalListChangedHandler = OnInternalListChanged;
            _itemPropertyChangedHandler = OnItemPropertyChanged;

            SubscribeToCollectionChangedEvent();
            SubscribeToPropertyChangedEvent( InternalList );
        }

        public override void DetachFromSourceCollection()
        {
            lock ( _syncObj )
            {
                // The flag is set under the lock, so an edit already queued for the UI thread sees
                // it and skips a view that is detached.
                _isDetached = true;
                base.DetachFromSourceCollection();

                UnsubscribeFromCollectionChangedEvent();
            }
        }

        public void DetachFromItems()
        {
            UnsubscribeFromPropertyChangedEvent( InternalList );
        }

        private void OnInternalListChanged( object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs )
        {
            switch ( notifyCollectionChangedEventArgs.Action )
            {
                case NotifyCollectionChangedAction.Add:
                    // Items added later are subscribed as well, so changes to their sort value
                    // also re-sort them.
                    SubscribeToPropertyChangedEvent( notifyCollectionChangedEventArgs.NewItems );
                    break;

                case NotifyCollectionChangedAction.Remove:
                    UnsubscribeFromPropertyChangedEvent( notifyCollectionChangedEventArgs.OldItems );
                    break;

                default:
                    // Only Add and Remove are handled here, which matches what the model's own
                    // handlers support.
                    throw new NotSupportedException();
            }
        }

        private void SubscribeToCollectionChangedEvent()
        {
            if ( InternalList is INotifyCollectionChanged collectionChangedEvent )
            {
                collectionChangedEvent.CollectionChanged += _internalListChangedHandler;
            }
        }

        private void UnsubscribeFromCollectionChangedEvent()
        {
            if ( InternalList is INotifyCollectionChanged collectionChangedEvent )
            {
                collectionChangedEvent.CollectionChanged -= _internalListChangedHandler;
            }
        }

        private void SubscribeToPropertyChangedEvent( IEnumerable items )
        {
            foreach ( var item in items )
            {
                if ( item is INotifyPropertyChanged propertyChangedEvent )
                {
                    propertyChangedEvent.PropertyChanged += _itemPropertyChangedHandler;
                }
            }
        }

        private void UnsubscribeFromPropertyChangedEvent( IEnumerable items )
        {
            foreach ( var item in items )
            {
                if ( item is INotifyPropertyChanged propertyChangedEvent )
                {
                    propertyChangedEvent.PropertyChanged -= _itemPropertyChangedHandler;
                }
            }
        }

        private void OnItemPropertyChanged( object sender, PropertyChangedEventArgs propertyChangedEventArgs )
        {
            if ( _isSortPropertyNamePredicate( propertyChangedEventArgs.PropertyName ) )
            {
                // Only the active sort property triggers a re-sort, which keeps unrelated property
                // changes cheap.
                EditItemAndCommitAsync( sender );
            }
        }

        // ObservableCollection's Add, Insert and Remove methods are not thread-safe in WPF.
        // ListCollectionVIew/CollectionView tries to raise explicit PropertyChanged events when filled from non-UI thread.
        // Therefore an early async call is necessary before the call of ICollectionViewFactory.CreateFor
        // CreateFor itself is called from a non-UI thread when the tree is building on a background thread.

        // Work around bug #120: DataGrid and \ or GridViewColumnHeader don't update when underlying collection changes
        // Re-editing and committing the item instance in the collection which fires the PropertyChanged event
        // doing the trick
        private void EditItemAndCommitAsync( object item )
        {
            Executers.InUiAsync( () =>
            {
                lock ( _syncObj )
                {
                    if ( _isDetached )
                    {
                        return;
                    }

                    // Committing the edit makes the ListCollectionView move the item to its new
                    // sorted position.
                    base.EditItem( item );
                    CommitEdit();
                }
            } );
        }
    }

    private sealed class Comparer : IComparer
    {
        private readonly IContextDependentComparer<SortOptions> _contextDependentComparer;

        public Comparer( IContextDependentComparer<SortOptions> contextDependentComparer )
        {
            _contextDependentComparer = contextDependentComparer;
        }

        public SortOptions SortOptions { get; set; }

        public int Compare( object x, object y )
        {
            // The options are read on every call, so changing SortOptions affects later
            // comparisons without replacing the comparer.
            return _contextDependentComparer.Compare( SortOptions, x, y );
        }
    }
}
