/*
 * Grid cell with its own default style key and one flag, IsExpanding (default false), for that
 * style and the surrounding code to set and read.
 */
using System.Windows;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.VisualPrimitives;







namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Cells
{
  public class GridExpanderCell : GridCellBase
  {
    static GridExpanderCell()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(GridExpanderCell), new FrameworkPropertyMetadata(typeof(GridExpanderCell)));
    }

    public static readonly DependencyProperty IsExpandingProperty =
      DependencyProperty.Register( nameof( IsExpanding ), typeof( bool ), typeof( GridExpanderCell ), new PropertyMetadata( false ) );

    public bool IsExpanding
    {
      get => (bool)GetValue( IsExpandingProperty );
      set => SetValue( IsExpandingProperty, value );
    }
  }
}
