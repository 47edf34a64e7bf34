using NorveVia.Kis.UI.Visuals.Converters;

namespace NorveVia.Pure.RestoreTool.Visuals;

/// <summary>
/// Exists only so this assembly references the converter's assembly; constructing it has no other
/// use.
/// </summary>
public sealed class DummyForLoading
{
    public DummyForLoading()
    {
        // ссылка на класс, чтобы Sewing сбилдил сборку КИС UI Visuals, иначе не катит - нельзя добавить ссылку на эту сборку, т.к. бесконечная компиляция
        new TagsToPromoStringConverter();
    }
}
