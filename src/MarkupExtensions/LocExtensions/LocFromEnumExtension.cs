/*
 * Markup extension that turns any value into a localization lookup. The value's text is wrapped in
 * Prefix and Postfix, adjusted by LocalizationOptions, and returned as a LocExtension in Scope
 * with optional parameters. Null input, and empty text unless allowed, map to the Common Empty
 * string. When Fallback is set, it replaces any key that the scope's localizer lacks.
 */
using NorveVia.UI.Core.Localization.Localizers;
using NorveVia.UI.Framework.Exceptions;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.UiKit.Localization;
using NorveVia.UI.Framework.UiKit.Localization.Localizer;
using NorveVia.UI.Framework.UiKit.Localization.Localizer.Strings;
using NorveVia.UI.Framework.UiKit.Localization.Markup.Converting;
using NorveVia.UI.Framework.UiKit.Localization.Markup.Extensions.Strings;

namespace NorveVia.Pure.RestoreTool.Visuals.MarkupExtensions.LocExtensions;

public sealed class LocFromEnumExtension : ResFromSourceExtension
{
    public string Scope { get; set; }

    public string Prefix { get; set; } = string.Empty;

    public string Postfix { get; set; } = string.Empty;

    public LocParameter Param { get; set; }

    public LocParameterCollection ParamsCollection { get; set; }
    
    public StringLocalizationOptions LocalizationOptions { get; set; } = StringLocalizationOptions.None;

    public bool AllowEmptyKey { get; set; }

    public LocExtension Fallback { get; set; }

    /// <inheritdoc />
    public override object GetResource(object key)
    {
        Guard.ArgumentIsNotNull(Prefix);
        Guard.ArgumentIsNotNull(Scope);
        // Param and ParamsCollection cannot be set together. A single Param is wrapped in a
        // one-item collection further down.
        Guard.Assert(ParamsCollection == null || Param == null, $"ParamsCollection and Param could not be specified together, key={key}");

        if (key == null)
        {
            return GetEmptyValue();
        }
        string keyStr = key.ToString();
        // With AllowEmptyKey, empty text still forms a key from Prefix and Postfix alone.
        if (!AllowEmptyKey && string.IsNullOrEmpty(keyStr))
        {
            return GetEmptyValue();
        }

        // Example: Prefix "State_", value Running and an empty Postfix give State_Running before
        // the options adjust it.
        var localizationKey = $"{Prefix}{keyStr}{Postfix}";
        LocalizationOptions.AdjustKey(ref localizationKey);

        // The key check runs only when a Fallback exists. Otherwise a missing key is left to the
        // LocExtension.
        if (Fallback != null && !GetStringLocalizer().ContainsKey(localizationKey)) 
        {
            return Fallback;
        }

        var loc = new LocExtension(localizationKey)
        {
            Scope = Scope
        };
        if (ParamsCollection != null)
        {
            loc.Params = ParamsCollection;
        }
        if (Param != null)
        {
            loc.Params = new LocParameterCollection { Param };
        }

        return loc;
    }

    private IStringLocalizer GetStringLocalizer()
    {
        return LocalizationManager.GetLocalizer<IStringLocalizer>(Scope);
    }

    private static LocExtension GetEmptyValue()
        => new("Empty", "Common");
}
