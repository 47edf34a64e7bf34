// Stand-in for the maker's framework: reading resource strings by key and scope, the key
// adjustment of the string-localization options, the event raised when a localization markup
// extension fails, and the custom-skin switch.
using System;
using NorveVia.UI.Framework.UiKit.Localization;
using NorveVia.UI.Framework.UiKit.Localization.Localizer;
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

namespace NorveVia.UI.Core.Localization.Localizers
{
    public static class StringLocalizationOptionsExtensions
    {
        /// <summary>Rewrites the key as the options ask; None leaves it as it is.</summary>
        public static void AdjustKey(this StringLocalizationOptions options, ref string key)
        {
            if (options != StringLocalizationOptions.None)
            {
                throw new ArgumentOutOfRangeException(nameof(options), options, null);
            }
        }
    }
}

namespace NorveVia.UI.Core.Localization.Engine
{
    public class LocExtensionExceptionHandledEventArgs : EventArgs
    {
        public LocExtensionExceptionHandledEventArgs(Exception exception, string description)
        {
            Exception = exception;
            Description = description;
        }

        public bool Handled { get; set; }

        public Exception Exception { get; }

        public string Description { get; }
    }

    public static class ExceptionPolicy
    {
        /// <summary>Raised when a localization markup extension fails; a handler sets Handled to swallow it.</summary>
        public static event Action<LocExtensionExceptionHandledEventArgs> ExceptionOccurred;

        internal static bool TryHandle(Exception exception, string description)
        {
            var args = new LocExtensionExceptionHandledEventArgs(exception, description);
            ExceptionOccurred?.Invoke(args);
            return args.Handled;
        }
    }

    public static class LocalizationPropertiesManager
    {
        public static CustomSkinsSwitch CustomSkinsSwitch { get; } = new();
    }

    public class CustomSkinsSwitch
    {
        /// <summary>
        /// Turns the custom skin off after a failure it caused; true when one was on. This stand-in
        /// loads no custom skin, so there is never one to turn off.
        /// </summary>
        public bool DisableCustomSkinDueToException(Exception exception)
        {
            return false;
        }
    }
}
