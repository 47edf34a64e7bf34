/*
 * Column header control that carries a caption string and a nullable check state and draws nothing
 * itself. It sets no default style key of its own, so its look comes from whatever style is
 * applied to it.
 */
using System.Windows;
using System.Windows.Controls;







namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ColumnHeaders
{
  public class CheckBoxColumnHeader : Control
  {
    /// <summary>
    /// Nullable so the header can show an indeterminate third state. It binds two-way by default,
    /// so a plain binding writes the user's change back.
    /// </summary>
    public static readonly DependencyProperty IsCheckedProperty =
      DependencyProperty.Register( nameof( IsChecked ), typeof( bool? ), typeof( CheckBoxColumnHeader ),
        new FrameworkPropertyMetadata( false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ) );

    public bool? IsChecked
    {
      get => (bool?)GetValue( IsCheckedProperty );
      set => SetValue( IsCheckedProperty, value );
    }

    public static readonly DependencyProperty HeaderProperty =
      DependencyProperty.Register( nameof( Header ), typeof( string ), typeof( CheckBoxColumnHeader ) );

    public string Header
    {
      get { return (string)GetValue(HeaderProperty); }
      set { SetValue(HeaderProperty, value); }
    }
  }
}
