// Stand-in for the maker's framework: markup extensions that turn a value or a binding into the resource
// it picks (ResFromSourceExtension, ResFromCollectionExtension over a ResourceCollection keyed by
// the value's text).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using NorveVia.UI.Framework.UiKit.Extensions;

namespace NorveVia.UI.Framework.UiKit.Localization.Markup.Converting
{
    /// <summary>
    /// Turns Source, a value or a binding, into the resource that GetResource picks for it; a
    /// resource that is itself a markup extension (a LocExtension) is resolved to its value.
    /// </summary>
    public abstract class ResFromSourceExtension : MarkupExtension, IValueConverter
    {
        public object Source { get; set; }

        public abstract object GetResource(object key);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Source is BindingBase ? ProvideBinding(null).ProvideValue(serviceProvider) : Convert(Source, typeof(object), null, null);
        }

        /// <summary>A binding whose value is the resource picked by the Source binding's value.</summary>
        public BindingBase ProvideBinding(DependencyObject target)
        {
            var source = Source as Binding ?? new Binding { Source = Source };
            var binding = new Binding { Path = source.Path, Mode = BindingMode.OneWay, Converter = this };
            source.CopySourceTo(binding);
            return binding;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var resource = GetResource(value);
            return resource is MarkupExtension markup ? markup.ProvideValue(null) : resource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Resources keyed by the text of the value that picks them (for example a visual state).</summary>
    public class ResourceCollection : ResourceDictionary
    {
    }

    public class ResFromCollectionExtension : ResFromSourceExtension
    {
        public ResourceCollection Collection { get; set; }

        public override object GetResource(object key)
        {
            var text = key?.ToString();
            return text != null && Collection != null && Collection.Contains(text) ? Collection[text] : null;
        }
    }
}
