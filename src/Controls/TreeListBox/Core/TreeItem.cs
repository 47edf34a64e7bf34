using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Mvvm;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core;

/// <summary>
/// A view model that represents one tree item.
/// </summary>
public sealed class TreeItem : BaseViewModel, IDisposable
{
    private INotifyCollectionChanged _childrenCollectionChangedEventSource;

    private bool _isExpandable;
    private bool _isExpanded;

    /// <summary>
    /// Initializes a new instance of the <see cref="TreeItem" /> class.
    /// </summary>
    public TreeItem()
    {
        // The parameterless instance is the invisible root, so its children start at level 0.
        Level = -1;

        _isExpandable = true;
        // The root is always expanded, so the top-level rows are shown at once.
        _isExpanded = true;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TreeItem" /> class.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="parent">The parent.</param>
    /// <param name="treeModel">The tree model.</param>
    public TreeItem( object value, TreeItem parent, ITreeModel treeModel )
    {
        Guard.ArgumentIsNotNull( value, nameof( value ) );
        Guard.ArgumentIsNotNull( parent, nameof( parent ) );
        Guard.ArgumentIsNotNull( treeModel, nameof( treeModel ) );

        Value = value;
        Parent = parent;
        Level = Parent.Level + 1;

        var lazyTreeItem = Value as ILazyTreeItem;
        if ( lazyTreeItem != null )
        {
            // A lazy item reports whether it has children without loading them, so its children
            // are not enumerated here.
            _isExpandable = lazyTreeItem.HasChildren;
        }
        else
        {
            var children = treeModel.GetChildren( Value );
            // For a non-lazy item, the row can expand only if it already has at least one child.
            _isExpandable = children.Cast<object>().Any();

            //When model has changed we have to check isExpatable again and inform view about this.
            _childrenCollectionChangedEventSource = children as INotifyCollectionChanged;
            if ( _childrenCollectionChangedEventSource != null )
            {
                _childrenCollectionChangedEventSource.CollectionChanged += OnChildrenCollectionChanged;
            }
        }

        var expandable = Value as IExpandable;
        if ( expandable != null )
        {
            _isExpanded = expandable.IsExpanded;
        }

        // Only values that are IExpandable or ILazyTreeItem are watched, and the same cast is
        // repeated in Dispose so the handler can be removed.
        var valueNotifier = expandable ?? ( INotifyPropertyChanged ) lazyTreeItem;
        if ( valueNotifier != null )
        {
            valueNotifier.PropertyChanged += OnValuePropertyChanged;
        }
    }

    /// <summary>
    /// Gets the value.
    /// </summary>
    public object Value { get; private set; }

    /// <summary>
    /// Gets the level.
    /// </summary>
    public int Level { get; private set; }

    /// <summary>
    /// Gets the parent.
    /// </summary>
    public TreeItem Parent { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this instance is expandable.
    /// </summary>
    public bool IsExpandable
    {
        get => _isExpandable;
        private set
        {
            if ( _isExpandable == value )
            {
                return;
            }
            _isExpandable = value;
            RaisePropertyChanged( nameof( IsExpandable ) );
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is expanded.
    /// </summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if ( _isExpanded == value )
            {
                return;
            }

            _isExpanded = value;
            RaisePropertyChanged( nameof(IsExpanded) );

            // Children are loaded on expand, never on collapse, and LoadChildren may run again on
            // every later expand.
            if ( Value is ILazyTreeItem lazyTreeItem && value )
            {
                lazyTreeItem.LoadChildren();
            }

            // The check prevents a loop, because the value's change event feeds back into this
            // setter, which then returns early on the equality test.
            if ( Value is IExpandable expandable && expandable.IsExpanded != value )
            {
                expandable.IsExpanded = value;
            }
        }
    }
    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        if ( Value != null )
        {
            var valueNotifier = ( Value as IExpandable ) ?? ( INotifyPropertyChanged ) ( Value as ILazyTreeItem );
            if ( valueNotifier != null )
            {
                valueNotifier.PropertyChanged -= OnValuePropertyChanged;
            }
            // Clearing Value makes a second Dispose call do nothing for the value subscription.
            Value = null;
        }

        if ( _childrenCollectionChangedEventSource != null )
        {
            _childrenCollectionChangedEventSource.CollectionChanged -= OnChildrenCollectionChanged;
            _childrenCollectionChangedEventSource = null;
        }

        Parent = null;
    }

    private void OnValuePropertyChanged( object sender, PropertyChangedEventArgs eventArgs )
    {
        switch ( eventArgs.PropertyName )
        {
            case nameof( ILazyTreeItem.HasChildren ):
                if ( Value is ILazyTreeItem lazyTree )
                {
                    IsExpandable = lazyTree.HasChildren;
                }
                break;

            case nameof( IExpandable.IsExpanded ):
                if ( Value is IExpandable expandable )
                {
                    IsExpanded = expandable.IsExpanded;
                }
                break;
        }
    }

    private void OnChildrenCollectionChanged( object sender, NotifyCollectionChangedEventArgs eventArgs )
    {
        if ( sender is IEnumerable children )
        {
            // Expandability is worked out again from the current contents, so removing the last
            // child hides the expander.
            IsExpandable = children.Cast<object>().Any();
        }
    }
}
