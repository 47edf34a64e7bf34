/*
 * Base for objects that extract filter strings from tree items by way of bindings declared on
 * them. A subclass's property binding serves as a template. GetBindingForItem clones that template
 * per item, with the item as source, and caches the clone. EvaluteBindingValue then resolves a
 * binding to a plain value by attaching it to a throwaway BindingEvaluator. Reset empties the
 * cache, and OnItemsRemoved drops the entries of removed items.
 */
using NorveVia.UI.Core.Extensions;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.UiKit.Extensions;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;







namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core.Filter
{
  [Ambient]
  public abstract class FilterSource : DependencyObject
  {
    /// <summary>
    /// Keyed by tree item. Holds each item's clone of the binding template, and holds null when
    /// there is no template.
    /// </summary>
    private readonly ConcurrentDictionary<object, BindingBase> _bindingCache = new ConcurrentDictionary<object, BindingBase>();

    public static readonly DependencyProperty NameProperty =
      DependencyProperty.Register( nameof( Name ), typeof( string ), typeof( FilterSource ) );

    public abstract IEnumerable<string> GetValues( object item );

    public string Name
    {
      get
      {
        return (string)GetValue(NameProperty);
      }

      set
      {
        SetValue(NameProperty, value);
      }
    }

    protected object EvaluteBindingValue( BindingBase binding )
    {
      Guard.ArgumentIsNotNull( binding, nameof( binding ) );

      return new BindingEvaluator( binding ).Evaluate();
    }

    /// <summary>
    /// The callback fills in Source only on a Binding whose Source is unset. A binding declared
    /// with an explicit Source keeps it, and other BindingBase kinds get no source.
    /// </summary>
    protected BindingBase Clone( BindingBase binding, object source )
    {
      return binding.CloneWith( b =>
      {
        if( b is Binding bb && bb.Source == null )
        {
          bb.Source = source;
        }
      } );
    }

    internal virtual void Reset()
    {
      _bindingCache.Clear();
    }

    internal virtual void OnItemsRemoved( IEnumerable removedItems )
    {
      Guard.ArgumentIsNotNull( removedItems, nameof( removedItems ) );

      foreach( var removedItem in removedItems )
      {
        _bindingCache.TryRemove( removedItem );
      }
    }

    /// <summary>
    /// GetOrAdd builds the clone only the first time an item is seen. Later calls for the same item
    /// return the cached clone, or cached null, until Reset or OnItemsRemoved removes it.
    /// </summary>
    protected BindingBase GetBindingForItem( object item, DependencyProperty property )
    {
      Guard.ArgumentIsNotNull( item, nameof( item ) );
      Guard.ArgumentIsNotNull( property, nameof( property ) );

      return _bindingCache.GetOrAdd( item, itemKey =>
      {
        var binding = GetBindingTemplate( property );
        return binding != null ? Clone( binding, itemKey ) : null;
      } );
    }

    private bool _bindingTemplateSealed;
    private BindingBase _bindingTemplate;

    /// <summary>
    /// The binding read on the first call is cached and returned on every later call, whatever
    /// property is passed then.
    /// </summary>
    private BindingBase GetBindingTemplate( DependencyProperty property )
    {
      if( !_bindingTemplateSealed )
      {
        _bindingTemplate = BindingOperations.GetBindingBase( this, property );
        _bindingTemplateSealed = true;
      }

      return _bindingTemplate;
    }

    /// <summary>
    /// Resolves a binding by setting it on its own Value property and reading the value back. A
    /// markup extension result is asked for its value, with this object as the target. A binding
    /// expression is reduced to its binding, and any binding found this way is evaluated again in a
    /// fresh evaluator.
    /// </summary>
    private class BindingEvaluator : DependencyObject, IProvideValueTarget, IServiceProvider
    {
      private static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register( "Value", typeof( object ), typeof( BindingEvaluator ) );

      public BindingEvaluator( BindingBase binding )
      {
        BindingOperations.SetBinding( this, ValueProperty, binding );
      }

      public object Evaluate()
      {
        var value = GetValue( ValueProperty );

        if( value is MarkupExtension markup )
        {
          value = markup.ProvideValue( this );
        }

        if( value is BindingExpressionBase bindingExpressionBase )
        {
          value = bindingExpressionBase.ParentBindingBase;
        }

        if( value is BindingBase binding )
        {
          value = new BindingEvaluator( binding ).Evaluate();
        }

        return value;
      }

      object IProvideValueTarget.TargetObject => this;
      object IProvideValueTarget.TargetProperty => ValueProperty;

      /// <summary>
      /// Only IProvideValueTarget is offered, so a markup extension can learn its target object and
      /// property and nothing else.
      /// </summary>
      object IServiceProvider.GetService( Type serviceType )
      {
        if( serviceType == typeof( IProvideValueTarget ) ) return this;

        return null;
      }
    }
  }
}
