using NorveVia.Kis.UI.Visuals.Converters;

namespace NorveVia.UI.Framework.UiKit.B2C.Converters
{
    /// <summary>
    /// Трюк для корректной загрузки целевой сборки (вообще, страдания по batch сборке)
    /// </summary>
    public sealed class DummyForLoading
    {
        public DummyForLoading()
        {
            // Constructing this converter makes its assembly load.
            new TagsToPromoStringConverter();
        }
    }
}
