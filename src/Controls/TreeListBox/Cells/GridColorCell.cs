/*
 * Paints a cell's background from a status value. The value's string form is looked up as a key in
 * CellColorDictionary, whose entries are ResExtension markup that yields a brush binding. That
 * binding is placed on the template part PART_BackgroundElement, through Border.Background if the
 * part is a Border or through Shape.Fill if it is a Shape. The color is recomputed when the cell
 * loads and whenever CellStatusValue changes, and a status with no matching entry paints
 * transparent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using NorveVia.UI.Framework.UiKit.Localization.Markup.Extensions.Xaml;
using NorveVia.UI.Framework.UiKit.Extensions;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.VisualPrimitives;







namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Cells
{
  /// <summary>
  /// ячейка с цветом фона
  /// <remarks>
  /// разделен на настройку параметров (CellColorDictionary и CellStatusValue) и вычисление цвета (RefreshCellColor)
  /// чтобы быть более универсальным
  /// </remarks>
  /// </summary>
  public class GridColorCell : GridCellBase
  {
    /// <summary>
    /// Set in OnApplyTemplate. Until then it is null, a refresh does nothing, and the refresh on
    /// Loaded paints the cell later.
    /// </summary>
    private FrameworkElement _backgroundElement;
    /// <summary>
    /// Has no change callback, so a new dictionary takes effect only at the next refresh triggered
    /// by loading or by a status change.
    /// </summary>
    public static readonly DependencyProperty CellColorDictionaryProperty =
      DependencyProperty.Register( nameof( CellColorDictionary ), typeof( ResourceDictionary ), typeof( GridColorCell ) );
    public static readonly DependencyProperty CellStatusValueProperty =
      DependencyProperty.Register( nameof( CellStatusValue ), typeof( object ), typeof( GridColorCell ), new PropertyMetadata( null, OnCellStatusValueChanged ) );

    static GridColorCell()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(GridColorCell), new FrameworkPropertyMetadata(typeof(GridColorCell)));
    }

    public GridColorCell()
    {
      // Covers status values set before the template existed, when the earlier refresh found no
      // background element to paint.
      Loaded += ( o, e ) => RefreshCellColor();
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      _backgroundElement = GetTemplateChild( "PART_BackgroundElement" ) as FrameworkElement;
    }

    /// <summary>
    /// коллекция цветов после конкретизации представляет всевозможные состояния ячеек
    /// </summary>
    public ResourceDictionary CellColorDictionary
    {
      get => (ResourceDictionary) GetValue( CellColorDictionaryProperty );
      set => SetValue( CellColorDictionaryProperty, value );
    }

    /// <summary>
    /// значение, на основании которого выбирается ключ
    /// </summary>
    public object CellStatusValue
    {
      get => GetValue( CellStatusValueProperty );
      set => SetValue( CellStatusValueProperty, value );
    }
    private static void OnCellStatusValueChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
    {
      if( d is GridColorCell cell )
      {
        cell.RefreshCellColor();
      }
    }

    /// <summary>
    /// Returns null when the key, the dictionary or a matching entry is missing. Keys are compared
    /// as strings, so an enum status Failed looks up the key "Failed". A matching entry must be a
    /// ResExtension, because the cast throws for any other type.
    /// </summary>
    private BindingBase GetCellColorBinding( object resourceKey )
    {
      if( resourceKey != null && CellColorDictionary != null )
      {
        var key = resourceKey.ToString();
        if( CellColorDictionary.Contains( key ) )
        {
          var markup = (ResExtension) CellColorDictionary[key];
          return markup.ProvideBinding();
        }
      }
      return null;
    }

    private void RefreshCellColor()
    {
      // A Border is tried first, and the part is treated as a Shape only if it is not a Border. A
      // part of neither type is left untouched.
      if( !TryUpdateCellBackgroundElement<Border>( Border.BackgroundProperty ) )
      {
        TryUpdateCellBackgroundElement<Shape>( Shape.FillProperty );
      }
    }

    /// <summary>
    /// установить цвет для границ или фигуры в зависимости от типа элемента TElement
    /// </summary>
    private bool TryUpdateCellBackgroundElement<TElement>( DependencyProperty backgroundDependencyProperty )
      where TElement : FrameworkElement
    {
      if( !( _backgroundElement is TElement ) )
      {
        return false;
      }

      var colorBinding = GetCellColorBinding( CellStatusValue );
      if( colorBinding != null )
      {
        _backgroundElement.SetBinding( backgroundDependencyProperty, colorBinding );
      }
      else
      {
        // A status with no entry paints transparent instead of keeping the previous color.
        _backgroundElement.SetValue( backgroundDependencyProperty, Brushes.Transparent );
      }

      return true;
    }
  }
}
