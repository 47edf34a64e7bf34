// Stand-in for the maker's framework: the localization manager. Strings are read by scope and key from the
// library's data file Localization/Strings.ini (sections are scopes, lines are key=value) in the
// program's folder; no string is held here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NorveVia.UI.Framework.UiKit.Localization.Localizer.Strings;

namespace NorveVia.UI.Framework.UiKit.Localization
{
    public sealed class DisplayCultureInfo
    {
        public DisplayCultureInfo(CultureInfo cultureInfo)
        {
            CultureInfo = cultureInfo;
        }

        public CultureInfo CultureInfo { get; }
    }

    public static class LocalizationManager
    {
        private const string StringsFile = "Localization/Strings.ini";

        private static readonly Lazy<IReadOnlyDictionary<string, Dictionary<string, string>>> Scopes = new(Load);

        public static DisplayCultureInfo DisplayCulture { get; } = new(CultureInfo.CurrentUICulture);

        /// <summary>The localizer of one scope; an unknown scope has no keys.</summary>
        public static T GetLocalizer<T>(string scope) where T : class
        {
            Scopes.Value.TryGetValue(scope, out var strings);
            return new StringLocalizer(scope, strings ?? new Dictionary<string, string>()) as T;
        }

        private static IReadOnlyDictionary<string, Dictionary<string, string>> Load()
        {
            var scopes = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
            var path = Path.Combine(AppContext.BaseDirectory, StringsFile);
            var current = (Dictionary<string, string>)null;
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>())
            {
                var text = line.Trim();
                if (text.Length == 0 || text.StartsWith(";", StringComparison.Ordinal))
                {
                    continue;
                }

                if (text.StartsWith("[", StringComparison.Ordinal) && text.EndsWith("]", StringComparison.Ordinal))
                {
                    var name = text.Substring(1, text.Length - 2);
                    if (!scopes.TryGetValue(name, out current))
                    {
                        scopes.Add(name, current = new Dictionary<string, string>(StringComparer.Ordinal));
                    }

                    continue;
                }

                var separator = text.IndexOf('=');
                if (current != null && separator > 0)
                {
                    current[text.Substring(0, separator).Trim()] = text.Substring(separator + 1).Trim();
                }
            }

            return scopes;
        }

        private sealed class StringLocalizer : IStringLocalizer
        {
            private readonly string _scope;
            private readonly Dictionary<string, string> _strings;

            public StringLocalizer(string scope, Dictionary<string, string> strings)
            {
                _scope = scope;
                _strings = strings;
            }

            public bool ContainsKey(string key) => _strings.ContainsKey(key);

            /// <summary>A missing key reads as "[scope.key]", so it shows where it is used.</summary>
            public string GetString(string key) => _strings.TryGetValue(key, out var value) ? value : $"[{_scope}.{key}]";
        }
    }
}
