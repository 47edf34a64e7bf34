/*
 * Grid cell that holds a nullable check state and can tie it to the selection of the ListViewItem
 * row that contains it. Turning on SyncWithRowSelection binds the row's IsSelected two-way to
 * IsChecked. Turning on SyncWithRowSelectionOneWay instead hooks the CheckBox inside the cell's
 * template, so checking selects the row and unchecking deselects it. Both hookups need the visual
 * tree, so if the cell is not loaded yet they wait for its Loaded event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NorveVia.UI.Framework.UiKit.Extensions;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.VisualPrimitives;







namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Cells
{
  public class GridCheckCell : GridCellBase
  {
    /// <summary>
    /// Default false. The change callback does work only when the value becomes true.
    /// </summary>
    public static readonly DependencyProperty SyncWithRowSelectionProperty =
      DependencyProperty.Register( nameof( SyncWithRowSelection ), typeof( bool ), typeof( GridCheckCell ),
        new PropertyMetadata( false, OnSyncWithRowSelectionChanged ) );

    static GridCheckCell()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(GridCheckCell), new FrameworkPropertyMetadata(typeof(GridCheckCell)));
    }

    public bool SyncWithRowSelection
    {
      get => (bool) GetValue( SyncWithRowSelectionProperty );
      set => SetValue( SyncWithRowSelectionProperty, value );
    }

    private static void OnSyncWithRowSelectionChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
    {
      var cell = (GridCheckCell) d;
      // A change back to false leaves any binding already placed on the row in force.
      if( cell.SyncWithRowSelection )
      {
        if( cell.IsLoaded )
        {
          CreateSyncBinding( cell );
        }
        else
        {
          // The row is found by walking up the visual tree, which works only once the cell is
          // loaded, so the binding waits for the Loaded event.
          cell.Loaded += ( o, arg ) => CreateSyncBinding( cell );
        }
      }
    }

    private static void CreateSyncBinding( GridCheckCell cell )
    {
      var row = cell.FindVisualParent<ListViewItem>();
      if( row != null )
      {
        // The row's IsSelected is the target and this cell's IsChecked is the source, so with
        // TwoWay mode a change on either side updates the other. Nothing is bound if no
        // ListViewItem encloses the cell.
        var binding=new Binding { Path = new PropertyPath( IsCheckedProperty ), Source=cell, Mode = BindingMode.TwoWay };
        row.SetBinding( ListBoxItem.IsSelectedProperty, binding );
      }
    }

    public static readonly DependencyProperty SyncWithRowSelectionOneWayProperty =
      DependencyProperty.Register( nameof( SyncWithRowSelectionOneWay ), typeof( bool ), typeof( GridCheckCell ),
        new PropertyMetadata( false, OnSyncWithRowSelectionOneWaySelectionChanged ) );

    public bool SyncWithRowSelectionOneWay
    {
      get => (bool) GetValue( SyncWithRowSelectionOneWayProperty );
      set => SetValue( SyncWithRowSelectionOneWayProperty, value );
    }

    private static void OnSyncWithRowSelectionOneWaySelectionChanged( DependencyObject d,
      DependencyPropertyChangedEventArgs e )
    {
      var cell = (GridCheckCell) d;
      if( cell.SyncWithRowSelectionOneWay )
      {
        if( cell.IsLoaded )
        {
          SyncSelection( cell );
        }
        else
        {
          cell.Loaded += ( _, __ ) => SyncSelection( cell );
        }
      }
    }

    /// <summary>
    /// Wires the template's CheckBox to the row: Checked selects the row and Unchecked deselects
    /// it, but a change in row selection is not passed back to the box. The row is looked up once
    /// here and captured by both handlers. Nothing is wired if the template has no CheckBox, and
    /// the indeterminate state has no handler, so it leaves selection as it is.
    /// </summary>
    private static void SyncSelection( GridCheckCell cell )
    {
      var checkBox = cell.FindVisualChild<CheckBox>();
      if( checkBox != null )
      {
        var row = cell.FindVisualParent<ListViewItem>();

        checkBox.Checked += (_, __) =>
        {
          if( row != null )
          {
            // Comparing first skips setting IsSelected when it already holds the wanted value.
            if( !row.IsSelected ) row.IsSelected = true;
          }
        };
        checkBox.Unchecked += (_, __) =>
        {
          if( row != null )
          {
            if( row.IsSelected ) row.IsSelected = false;
          }
        };
      }
    }

    /// <summary>
    /// Nullable so a third, indeterminate state can be held. It defaults to false and binds two-way
    /// by default, so a plain binding to it writes back to its source.
    /// </summary>
    public static readonly DependencyProperty IsCheckedProperty =
      DependencyProperty.Register( nameof( IsChecked ), typeof( bool? ), typeof( GridCheckCell ),
        new FrameworkPropertyMetadata( false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ) );

    public bool? IsChecked
    {
      get => (bool?) GetValue( IsCheckedProperty );
      set => SetValue( IsCheckedProperty, value );
    }
  }
}
