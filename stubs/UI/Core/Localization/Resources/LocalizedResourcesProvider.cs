// Stand-in for the maker's framework: resource strings by key and scope, read through the localization manager.
using NorveVia.UI.Framework.UiKit.Localization;
using NorveVia.UI.Framework.UiKit.Localization.Localizer.Strings;

namespace NorveVia.UI.Core.Localization.Resources
{
    public static class LocalizedResourcesProvider
    {
        public static string GetResourceString(string key, string scope = "Common")
        {
            return LocalizationManager.GetLocalizer<IStringLocalizer>(scope).GetString(key);
        }
    }
}
