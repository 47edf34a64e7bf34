// Stand-in for the maker's framework: the string localizer of one scope.
namespace NorveVia.UI.Framework.UiKit.Localization.Localizer.Strings
{
    public interface IStringLocalizer
    {
        bool ContainsKey(string key);

        string GetString(string key);
    }
}
