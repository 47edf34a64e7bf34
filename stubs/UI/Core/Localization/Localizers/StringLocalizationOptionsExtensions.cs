// Stand-in for the maker's framework: the key adjustment of the string-localization options.
using System;
using NorveVia.UI.Framework.UiKit.Localization.Localizer;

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
