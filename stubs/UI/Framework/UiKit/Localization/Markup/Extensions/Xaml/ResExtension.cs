// Stand-in for the maker's framework: ResExtension, an application resource by key as a value or a binding;
// in a resource dictionary it stays itself.
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace NorveVia.UI.Framework.UiKit.Localization.Markup.Extensions.Xaml
{
    /// <summary>An application resource by key, as a value or as a one-way binding to it.</summary>
    public class ResExtension : MarkupExtension
    {
        public ResExtension()
        {
        }

        public ResExtension(object key)
        {
            Key = key;
        }

        public object Key { get; set; }

        /// <summary>
        /// The resource; the extension itself where it is an entry of a dictionary, read later as a ResExtension.
        /// A compiled dictionary creates its entries on first lookup with no target object.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return serviceProvider?.GetService(typeof(IProvideValueTarget)) is IProvideValueTarget { TargetObject: null or ResourceDictionary }
                ? this
                : Application.Current?.TryFindResource(Key);
        }

        public BindingBase ProvideBinding()
        {
            return new Binding { Source = ProvideValue(null), Mode = BindingMode.OneWay };
        }
    }
}
