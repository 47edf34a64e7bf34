// Stand-in for the maker's framework: the string-localization options.
namespace NorveVia.UI.Framework.UiKit.Localization.Localizer
{
    public enum StringLocalizationOptions
    {
        None
    }
}
