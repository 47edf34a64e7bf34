/*
 * Filter source that yields at most one string per tree item. The binding set on Value is cloned
 * with the item as source, evaluated, and its ToString returned. A null item, an unset Value
 * binding or a null result each yield an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;



namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core.Filter
{
  public class ValueSource : FilterSource
  {

    public static readonly DependencyProperty ValueProperty =
      DependencyProperty.Register("Value", typeof(object), typeof(ValueSource));

    public object Value
    {
      get
      {
        return GetValue(ValueProperty);
      }
      set
      {
        SetValue(ValueProperty, value);
      }
    }

    public override IEnumerable<string> GetValues( object item )
    {
      if( item == null )
      {
        return Enumerable.Empty<string>();
      }

      var valueBinding = GetValueBindingForItem( item );
      if( valueBinding == null )
      {
        return Enumerable.Empty<string>();
      }

      var value = EvaluteBindingValue(valueBinding);

      // An empty string result still counts as one value.
      return value == null ? Enumerable.Empty<string>() : new[] { value.ToString() };
    }

    private BindingBase GetValueBindingForItem( object item ) => GetBindingForItem( item, ValueProperty );
  }
}
