/*
 * Filter source that turns each tree item into any number of strings. The binding set on
 * Collection, cloned with the item as its source, yields a sequence, and each element of that
 * sequence becomes one string. When Element also carries a binding, that binding is cloned per
 * element with the element as source and its result is turned into text; otherwise each element's
 * ToString is used. Null elements and null results become empty strings.
 */
using NorveVia.UI.Framework.Guards;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;


namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core.Filter
{
  public class CollectionSource : FilterSource
  {    
    public static readonly DependencyProperty CollectionProperty =
      DependencyProperty.Register(nameof( Collection ), typeof( IEnumerable ), typeof( CollectionSource ) );
 
    public IEnumerable Collection
    {
      get
      {
        return (IEnumerable)GetValue(CollectionProperty);
      }
      set
      {
        SetValue(CollectionProperty, value);
      }
    }

 
    public static readonly DependencyProperty ElementProperty =
      DependencyProperty.Register(nameof( Element ), typeof( string ), typeof( CollectionSource ) );

    public string Element
    {
      get
      {
        return (string)GetValue(ElementProperty);
      }
      set
      {
        SetValue(ElementProperty, value);
      }
    }

    /// <summary>
    /// Runs lazily as an iterator, so the bindings are evaluated only while the result is
    /// enumerated. A null item, or a collection binding that does not yield an IEnumerable,
    /// produces no strings. For an item whose collection holds "a" and null, with no Element
    /// binding, the result is "a" followed by an empty string.
    /// </summary>
    public override IEnumerable<string> GetValues( object item )
    {
      if( item == null )
      {
        yield break;
      }

      var collection = GetCollection( item );
      if( collection == null )
      {
        yield break;
      }

      var elementBindingTemplate = GetElementBindingTemplate();

      if( elementBindingTemplate != null )
      {
        foreach( var value in collection )
        {
          // Each element gets its own clone, so the template keeps no element as its source.
          var elementBinding = Clone(elementBindingTemplate, value);

          yield return EvaluteBindingValue( elementBinding )?.ToString() ?? string.Empty;
        }
      }
      else
      {
        foreach( var value in collection )
        {
          yield return value?.ToString() ?? string.Empty;
        }
      }
    }

    private IEnumerable GetCollection( object item )
    {
      var collectionBinding = GetCollectionBindingForItem( item );
      // With no binding on Collection there are no values for any item.
      return collectionBinding == null
        ? null
        : EvaluteBindingValue( collectionBinding ) as IEnumerable;

    }

    private bool _elementBindingTemplateSealed;
    private BindingBase _elementBindingTemplate;

    private BindingBase GetCollectionBindingForItem( object item ) => GetBindingForItem( item, CollectionProperty );

    /// <summary>
    /// The binding on Element serves as a template; its current value is never read. It is fetched
    /// on the first call and cached, so a binding set on Element afterwards is not picked up.
    /// </summary>
    private BindingBase GetElementBindingTemplate()
    {
      if( !_elementBindingTemplateSealed )
      {
        _elementBindingTemplate = BindingOperations.GetBindingBase( this, ElementProperty );
        _elementBindingTemplateSealed = true;
      }

      return _elementBindingTemplate;
    }
  }
}
