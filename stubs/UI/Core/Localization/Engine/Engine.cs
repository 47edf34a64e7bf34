// Stand-in for the maker's framework: the event raised when a localization markup extension fails, and the
// custom-skin switch (on while the host says a custom skin is loaded).
using System;
using System.Diagnostics;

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
        /// <summary>Whether a custom skin is on; the host turns it on when it loads one.</summary>
        public bool IsCustomSkinEnabled { get; set; }

        /// <summary>Turns the custom skin off after a failure it caused; true when one was on.</summary>
        public bool DisableCustomSkinDueToException(Exception exception)
        {
            if (!IsCustomSkinEnabled)
            {
                return false;
            }

            IsCustomSkinEnabled = false;
            Trace.TraceWarning($"Custom skin turned off after {exception.GetType().Name}: {exception.Message}");
            return true;
        }
    }
}
