// Stand-in for the maker's framework: the LocExtension markup extension and its parameters, over the
// localized strings.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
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

        /// <summary>The string; the extension itself where the target property takes a LocExtension.</summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var property = (serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget)?.TargetProperty;
            var propertyType = (property as PropertyInfo)?.PropertyType ?? (property as DependencyProperty)?.PropertyType;
            return propertyType != null && typeof(LocExtension).IsAssignableFrom(propertyType) ? this : ProvideConstantStringValue();
        }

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
