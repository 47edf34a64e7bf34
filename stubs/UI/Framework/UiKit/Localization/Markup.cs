// Stand-in for the maker's framework: XAML markup extensions over the localized strings
// (LocExtension with its parameters), over application resources (ResExtension), and over a value
// that picks a resource (ResFromSourceExtension, ResFromCollectionExtension with a
// ResourceCollection keyed by that value's text).
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using NorveVia.UI.Framework.UiKit.Localization.Localizer.Strings;
using LocEngine = NorveVia.UI.Core.Localization.Engine.ExceptionPolicy;

namespace NorveVia.UI.Framework.UiKit.Localization.Markup.Extensions.Strings
{
    public class LocParameter
    {
        public object Value { get; set; }
    }

    public class LocParameterCollection : Collection<LocParameter>
    {
    }

    /// <summary>The string of Key in Scope, formatted with Params when there are any.</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class LocExtension : MarkupExtension
    {
        public LocExtension(string key) : this(key, "Common")
        {
        }

        public LocExtension(string key, string scope)
        {
            Key = key;
            Scope = scope;
        }

        public string Key { get; set; }

        public string Scope { get; set; }

        public LocParameterCollection Params { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) => ProvideConstantStringValue();

        public string ProvideConstantStringValue()
        {
            var text = LocalizationManager.GetLocalizer<IStringLocalizer>(Scope).GetString(Key);
            if (Params == null || Params.Count == 0)
            {
                return text;
            }

            try
            {
                return string.Format(LocalizationManager.DisplayCulture.CultureInfo, text, Params.Select(p => p.Value).ToArray());
            }
            catch (FormatException exception) when (LocEngine.TryHandle(exception, $"Cannot format {Scope}.{Key}"))
            {
                return text;
            }
        }
    }
}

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

        public override object ProvideValue(IServiceProvider serviceProvider) => Application.Current?.TryFindResource(Key);

        public BindingBase ProvideBinding()
        {
            return new Binding { Source = ProvideValue(null), Mode = BindingMode.OneWay };
        }
    }
}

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
            return new Binding
            {
                Path = source.Path,
                Source = source.Source,
                RelativeSource = source.RelativeSource,
                ElementName = source.ElementName,
                Mode = BindingMode.OneWay,
                Converter = this,
            };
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
