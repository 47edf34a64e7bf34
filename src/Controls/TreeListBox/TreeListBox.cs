using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using NorveVia.Pure.RestoreTool.Visuals.AttachedBehaviors;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.AttachedBehaviors;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core.Filter;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Search;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;
using NorveVia.Pure.RestoreTool.Visuals.Helpers;
using NorveVia.Pure.RestoreTool.Visuals.PersistentStorage;
using NorveVia.UI.Framework.UiKit.Extensions;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox;

/// <summary>
/// Tree grid: shows the visible rows of TreeModel as TreeItems in a ListView whose GridView holds
/// Columns. It builds the projection that expands, filters and sorts the rows, sorts by a clicked
/// column header, filters by Filter and keeps the column layout under
/// TreelistboxBehavior.StorageName. It never uses its own Tag, which DragAndDropBehavior borrows.
/// </summary>
[TemplatePart(Name = ListViewPartName, Type = typeof(ListView))]
public class TreeListBox : Control
{
    private const string ListViewPartName = "PART_ListView";

    #region Dependency Properties

    public static readonly DependencyProperty TreeModelProperty =
        DependencyProperty.Register(nameof(TreeModel), typeof(ITreeModel), typeof(TreeListBox),
            new PropertyMetadata(null, (d, e) => ((TreeListBox)d).RebuildProjection()));

    public static readonly DependencyProperty ColumnsProperty =
        DependencyProperty.Register(nameof(Columns), typeof(GridViewColumnList), typeof(TreeListBox),
            new PropertyMetadata(null, (d, e) => ((TreeListBox)d).OnColumnsChanged((GridViewColumnList)e.OldValue, (GridViewColumnList)e.NewValue)));

    /// <summary>
    /// Expand state of rows that have no state of their own when the model is set or replaced; a
    /// new value is applied to the rows already shown.
    /// </summary>
    public static readonly DependencyProperty CollapseModeProperty =
        DependencyProperty.Register(nameof(CollapseMode), typeof(CollapseMode), typeof(TreeListBox),
            new PropertyMetadata(CollapseMode.None,
                (d, e) => ((TreeListBox)d)._projection?.ApplyExpandedState(new Dictionary<object, bool>(), (CollapseMode)e.NewValue)));

    public static readonly DependencyProperty FilterProperty =
        DependencyProperty.Register(nameof(Filter), typeof(string), typeof(TreeListBox),
            new PropertyMetadata(string.Empty, (d, e) => ((TreeListBox)d).ApplyFilter()));

    public static readonly DependencyProperty FilterSourcesProperty =
        DependencyProperty.Register(nameof(FilterSources), typeof(FilterSourceCollection), typeof(TreeListBox),
            new PropertyMetadata(null, (d, e) => ((TreeListBox)d).RebuildProjection()));

    /// <summary>
    /// Follows the model value of the inner ListView's selected row. A model value set from outside
    /// is revealed by expanding its ancestors, and its row is selected once the template and the
    /// tree that holds it exist; the control's own changes to the rows leave it alone.
    /// </summary>
    public static readonly DependencyProperty SelectedItemProperty =
        DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(TreeListBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TreeListBox)d).OnSelectedItemChanged(e.NewValue)));

    public static readonly DependencyProperty HeaderVisibilityProperty =
        DependencyProperty.Register(nameof(HeaderVisibility), typeof(Visibility), typeof(TreeListBox),
            new PropertyMetadata(Visibility.Visible));

    private static readonly DependencyPropertyKey IsEmptyPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(IsEmpty), typeof(bool), typeof(TreeListBox),
            new PropertyMetadata(true, (d, e) => ((TreeListBox)d).IsEmptyChanged?.Invoke(d, e)));

    public static readonly DependencyProperty IsEmptyProperty = IsEmptyPropertyKey.DependencyProperty;

    #endregion

    #region Routed Events

    /// <summary>
    /// Raised when a column header click changes the sort column or direction;
    /// ColumnSortBehavior routes it back to OnSortPropertiesChangedCore.
    /// </summary>
    public static readonly RoutedEvent SortPropertiesChangedEvent =
        EventManager.RegisterRoutedEvent("SortPropertiesChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TreeListBox));

    /// <summary>
    /// Raised after the rows have been filtered by a new Filter.
    /// </summary>
    public static readonly RoutedEvent FilterAppliedEvent =
        EventManager.RegisterRoutedEvent("FilterApplied", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TreeListBox));

    #endregion

    private readonly SearchTextHighlightManager _searchTextHighlightManager;
    private ListView _listView;
    private TreeListBoxProjection _projection;
    private TreeModelFlatProjection<TreeItem> _rows;
    private FilterOptions _filterOptions;
    private SortDescriptionMapper _sortDescriptionMapper;
    private GridViewColumn _sortColumn;
    private ListSortDirection _sortDirection;
    private bool _isSorted;
    private GridColumnSettingsCollection _columnSettings;
    private IList<GridViewColumn> _settingsColumns;
    private bool _isSyncingSelection;

    private static readonly DependencyPropertyDescriptor IsColumnVisibleDescriptor =
        DependencyPropertyDescriptor.FromProperty(ColumnBehavior.IsColumnVisibleProperty, typeof(GridViewColumn));

    static TreeListBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListBox), new FrameworkPropertyMetadata(typeof(TreeListBox)));
    }

    public TreeListBox()
    {
        SetCurrentValue(ColumnsProperty, new GridViewColumnList());
        CommandBindings.Add(new CommandBinding(TreeListBoxCommands.ExpandAll, (_, _) => ExpandAll()));
        CommandBindings.Add(new CommandBinding(TreeListBoxCommands.CollapseAll, (_, _) => CollapseAll()));
        AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnColumnHeaderClick));
        _searchTextHighlightManager = new SearchTextHighlightManager(this);
        Loaded += (_, _) => LoadColumnSettings();
    }

    public event DependencyPropertyChangedEventHandler IsEmptyChanged;

    /// <summary>
    /// Raised at the end of OnApplyTemplate, once ItemsControl is available.
    /// </summary>
    public event EventHandler TemplateAppliedEvent;

    #region Properties

    public ITreeModel TreeModel
    {
        get => (ITreeModel)GetValue(TreeModelProperty);
        set => SetValue(TreeModelProperty, value);
    }

    public GridViewColumnList Columns
    {
        get => (GridViewColumnList)GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }

    public CollapseMode CollapseMode
    {
        get => (CollapseMode)GetValue(CollapseModeProperty);
        set => SetValue(CollapseModeProperty, value);
    }

    public string Filter
    {
        get => (string)GetValue(FilterProperty);
        set => SetValue(FilterProperty, value);
    }

    public FilterSourceCollection FilterSources
    {
        get => (FilterSourceCollection)GetValue(FilterSourcesProperty);
        set => SetValue(FilterSourcesProperty, value);
    }

    public object SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    /// <summary>
    /// The selected rows of the inner ListView; null before the template is applied.
    /// </summary>
    public IList SelectedItems => _listView?.SelectedItems;

    public Visibility HeaderVisibility
    {
        get => (Visibility)GetValue(HeaderVisibilityProperty);
        set => SetValue(HeaderVisibilityProperty, value);
    }

    public bool IsEmpty => (bool)GetValue(IsEmptyProperty);

    public ItemsControl ItemsControl => _listView;

    #endregion

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        if (_listView != null)
        {
            _listView.SelectionChanged -= OnListViewSelectionChanged;
            (_listView.View as GridView)?.Columns.Clear();
        }

        _listView = GetTemplateChild(ListViewPartName) as ListView;
        if (_listView != null)
        {
            FillGridViewColumns();
            _listView.ItemsSource = _rows;
            _listView.SelectionChanged += OnListViewSelectionChanged;
            OnSelectedItemChanged(SelectedItem);
            TemplateAppliedEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public void ExpandAll() => _projection?.ExpandAll();

    public void CollapseAll() => _projection?.CollapseAll();

    /// <summary>
    /// Sorts the rows by the current sort column and marks its header with the direction.
    /// </summary>
    internal void OnSortPropertiesChangedCore()
    {
        if (_projection == null || _sortColumn == null || !_sortDescriptionMapper.ContainMapping(_sortColumn))
        {
            return;
        }

        _isSorted = true;
        _projection.Sort(new SortOptions
        {
            GridViewColumn = _sortColumn,
            SortDescriptionMapper = _sortDescriptionMapper,
            SortPropertyName = _sortDescriptionMapper.GetPropertyName(_sortColumn),
            ListSortDirection = _sortDirection,
        });

        foreach (var header in _listView?.FindVisualChildren<GridViewColumnHeader>() ?? Enumerable.Empty<GridViewColumnHeader>())
        {
            ColumnSortBehavior.SetHeaderSortDirection(header, header.Column != null && header.Column == _sortColumn ? _sortDirection : null);
        }
    }

    /// <summary>
    /// The filter-source matches for a row (a TreeItem) or a model value; empty when there are none.
    /// </summary>
    internal KeyValuePair<string, string>[] GetFilteredValuesForItem(object item)
    {
        var value = item is TreeItem treeItem ? treeItem.Value : item;
        return _projection?.GetFilteredValuesForItem(value) ?? Array.Empty<KeyValuePair<string, string>>();
    }

    /// <summary>
    /// Columns declared in XAML are added to the collection the control already holds, so its
    /// changes rebuild as a new collection does.
    /// </summary>
    private void OnColumnsChanged(GridViewColumnList oldColumns, GridViewColumnList newColumns)
    {
        if (oldColumns != null)
        {
            oldColumns.CollectionChanged -= OnColumnsCollectionChanged;
        }

        if (newColumns != null)
        {
            newColumns.CollectionChanged += OnColumnsCollectionChanged;
        }

        OnColumnsCollectionChanged(newColumns, null);
    }

    private void OnColumnsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        FillGridViewColumns();
        RebuildProjection();
    }

    /// <summary>
    /// The GridView shows the declared columns whose ColumnBehavior.IsColumnVisible is true, and
    /// follows that flag when it changes.
    /// </summary>
    private void FillGridViewColumns()
    {
        if (_listView?.View is not GridView gridView)
        {
            return;
        }

        gridView.Columns.Clear();
        foreach (var column in Columns ?? new GridViewColumnList())
        {
            IsColumnVisibleDescriptor.RemoveValueChanged(column, OnColumnVisibilityChanged);
            IsColumnVisibleDescriptor.AddValueChanged(column, OnColumnVisibilityChanged);
            if (ColumnBehavior.GetIsColumnVisible(column))
            {
                gridView.Columns.Add(column);
            }
        }
    }

    /// <summary>
    /// A column shown again goes after the shown columns whose place comes before its own; the
    /// change is stored.
    /// </summary>
    private void OnColumnVisibilityChanged(object sender, EventArgs e)
    {
        var column = (GridViewColumn)sender;
        if (Columns?.Contains(column) != true || _listView?.View is not GridView gridView)
        {
            return;
        }

        if (!ColumnBehavior.GetIsColumnVisible(column))
        {
            gridView.Columns.Remove(column);
        }
        else if (!gridView.Columns.Contains(column))
        {
            var place = GetColumnPlace(column);
            gridView.Columns.Insert(gridView.Columns.Count(shown => GetColumnPlace(shown) < place), column);
        }

        if (_columnSettings != null)
        {
            SaveColumnSettings(gridView, _settingsColumns);
        }
    }

    /// <summary>
    /// The column's stored display index when settings were loaded for it, else its index among
    /// Columns.
    /// </summary>
    private int GetColumnPlace(GridViewColumn column)
    {
        var settingsIndex = _settingsColumns?.IndexOf(column) ?? -1;
        return settingsIndex >= 0 ? _columnSettings.GetColumnSettings(settingsIndex).DisplayIndex : Columns.IndexOf(column);
    }

    /// <summary>
    /// Builds the projection over TreeModel from the columns' sort and filter settings. The old
    /// projection is detached, and rows that stay keep their expanded state.
    /// </summary>
    private void RebuildProjection()
    {
        var columns = Columns ?? new GridViewColumnList();
        var columnToPropertyName = new Dictionary<GridViewColumn, string>();
        var valueBindings = new List<Binding>();
        var propertyNames = new List<string>();
        foreach (var column in columns)
        {
            var propertyName = ColumnSortBehavior.GetSortPropertyName(column);
            propertyNames.Add(propertyName);
            if (ColumnSortBehavior.GetSortPropertyDescriptor(column) is ColumnSortExtension { ValueBinding: { } valueBinding })
            {
                valueBindings.Add(valueBinding);
                propertyName ??= string.IsNullOrEmpty(valueBinding.Path?.Path) ? "." : valueBinding.Path.Path;
            }

            if (!string.IsNullOrEmpty(propertyName))
            {
                columnToPropertyName[column] = propertyName;
            }
        }

        var displayedDataStorage = new DisplayedDataStorage(valueBindings, propertyNames);
        _sortDescriptionMapper = new SortDescriptionMapper(columnToPropertyName, displayedDataStorage);
        _filterOptions = new FilterOptions
        {
            PropertyNames = columnToPropertyName.Values.Distinct().ToList(),
            FilterSources = FilterSources,
            SearchText = Filter ?? string.Empty,
        };

        var expandedState = _projection?.GetExpandedStateDictionary() ?? new Dictionary<object, bool>();
        _rows?.DetachFromSourceTreeModel();
        _projection?.DetachFromSourceTreeModel();
        _projection = null;
        _rows = null;

        if (TreeModel != null)
        {
            _projection = new TreeListBoxProjection(TreeModel, displayedDataStorage, _filterOptions, true);
            _projection.ApplyExpandedState(expandedState, CollapseMode);
            if (!string.IsNullOrEmpty(_filterOptions.SearchText))
            {
                _projection.Filter();
            }

            _rows = _projection.Flatten<TreeItem>();
            _rows.CollectionChanged += (_, _) => UpdateIsEmpty();
            if (_isSorted)
            {
                OnSortPropertiesChangedCore();
            }
        }

        if (_listView != null)
        {
            // The ListView drops the old row here; SelectedItem keeps its value and is applied below.
            _isSyncingSelection = true;
            _listView.ItemsSource = _rows;
            _isSyncingSelection = false;
        }

        UpdateIsEmpty();
        if (_projection != null && !string.IsNullOrEmpty(_filterOptions.SearchText))
        {
            RaiseEvent(new RoutedEventArgs(FilterAppliedEvent, this));
            _searchTextHighlightManager.UpdateSearchText(Filter);
        }

        OnSelectedItemChanged(SelectedItem);
    }

    private void UpdateIsEmpty()
    {
        SetValue(IsEmptyPropertyKey, _rows == null || _rows.Count == 0);
    }

    private void ApplyFilter()
    {
        if (_projection == null)
        {
            return;
        }

        _filterOptions.SearchText = Filter ?? string.Empty;
        _projection.Filter();
        RaiseEvent(new RoutedEventArgs(FilterAppliedEvent, this));
        _searchTextHighlightManager.UpdateSearchText(Filter);
    }

    /// <summary>
    /// A click on a sortable column's header makes it the sort column; a second click reverses
    /// the direction.
    /// </summary>
    private void OnColumnHeaderClick(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is not GridViewColumnHeader { Role: not GridViewColumnHeaderRole.Padding, Column: { } column }
            || _sortDescriptionMapper == null || !_sortDescriptionMapper.ContainMapping(column))
        {
            return;
        }

        if (column == _sortColumn)
        {
            _sortDirection = _sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
        }
        else
        {
            _sortColumn = column;
            _sortDirection = ColumnSortBehavior.GetInitialSortDirection(column);
        }

        RaiseEvent(new RoutedEventArgs(SortPropertiesChangedEvent, this));
    }

    private void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.OriginalSource != _listView || _isSyncingSelection)
        {
            return;
        }

        _isSyncingSelection = true;
        SetCurrentValue(SelectedItemProperty, (_listView.SelectedItem as TreeItem)?.Value);
        _isSyncingSelection = false;
    }

    private void OnSelectedItemChanged(object value)
    {
        if (_isSyncingSelection || _listView == null)
        {
            return;
        }

        if (value != null && value is not TreeItem)
        {
            _projection?.EnsureAvailable(value);
            value = _rows?.FirstOrDefault(row => ReferenceEquals(row.Value, value));
        }

        // A value whose row does not exist yet stays SelectedItem while the ListView selects nothing.
        _isSyncingSelection = value == null;
        _listView.SelectedItem = value;
        _isSyncingSelection = false;
        if (value != null)
        {
            _listView.ScrollIntoView(value);
        }
    }

    #region Column settings

    /// <summary>
    /// Reads each declared column's width, position and visibility stored under StorageName, keyed
    /// by its index among Columns, with the declared values as defaults, and writes them back when
    /// the user resizes or moves a column or its visibility changes.
    /// </summary>
    private void LoadColumnSettings()
    {
        var storageName = TreelistboxBehavior.GetStorageName(this);
        if (_columnSettings != null || string.IsNullOrWhiteSpace(storageName) || _listView?.View is not GridView gridView)
        {
            return;
        }

        var columns = (Columns ?? new GridViewColumnList()).ToList();
        var defaults = Enumerable.Range(0, columns.Count).ToDictionary(index => index, index => new UserGridColumnSettings
        {
            Width = double.IsNaN(columns[index].Width) ? 0 : (int)columns[index].Width,
            DisplayIndex = index,
            IsVisible = ColumnBehavior.GetIsColumnVisible(columns[index]),
        });
        var columnSettings = new GridColumnSettingsCollection(storageName, defaults,
                                                              new UserGridColumnPersistentStorage(new KisUserRegistryStorageDecorator()));

        // The stored values are applied before _columnSettings is set, so applying them stores nothing.
        var stored = columns.Select((column, index) => (column, settings: columnSettings.GetColumnSettings(index))).ToList();
        foreach (var (column, settings) in stored)
        {
            column.SetCurrentValue(ColumnBehavior.IsColumnVisibleProperty, settings.IsVisible);
            if (settings.Width > 0)
            {
                column.Width = settings.Width;
            }
        }

        var shown = stored.Where(x => x.settings.IsVisible).OrderBy(x => x.settings.DisplayIndex).Select(x => x.column).ToList();
        for (var target = 0; target < shown.Count; target++)
        {
            gridView.Columns.Move(gridView.Columns.IndexOf(shown[target]), target);
        }

        _columnSettings = columnSettings;
        _settingsColumns = columns;

        // A double-click on a gripper sets Width to NaN, and ActualWidth becomes the fitted width
        // only once layout has measured the column: a new width is saved after the next layout pass.
        void SaveAfterLayout(object sender, EventArgs e)
        {
            LayoutUpdated -= SaveAfterLayout;
            SaveColumnSettings(gridView, columns);
        }

        var widthDescriptor = DependencyPropertyDescriptor.FromProperty(GridViewColumn.WidthProperty, typeof(GridViewColumn));
        foreach (var column in columns)
        {
            widthDescriptor.AddValueChanged(column, (_, _) => LayoutUpdated += SaveAfterLayout);
        }

        gridView.Columns.CollectionChanged += (_, e) =>
        {
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                SaveColumnSettings(gridView, columns);
            }
        };
    }

    /// <summary>
    /// Width is the column's new width, ActualWidth only while it is Auto; a hidden column keeps
    /// its stored place.
    /// </summary>
    private void SaveColumnSettings(GridView gridView, IList<GridViewColumn> columns)
    {
        for (var index = 0; index < columns.Count; index++)
        {
            var column = columns[index];
            var width = double.IsNaN(column.Width) ? column.ActualWidth : column.Width;
            var displayIndex = gridView.Columns.IndexOf(column);
            _columnSettings.UpdateColumnSettings(index, settings =>
            {
                settings.Width = double.IsNaN(width) ? 0 : (int)width;
                if (displayIndex >= 0)
                {
                    settings.DisplayIndex = displayIndex;
                }

                settings.IsVisible = ColumnBehavior.GetIsColumnVisible(column);
            });
        }
    }

    #endregion
}
