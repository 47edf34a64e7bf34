/*
 * Plain holder for one grid column's stored layout. Clone makes an independent copy of its three
 * value fields.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.PersistentStorage;

public class UserGridColumnSettings
{
    public int DisplayIndex { get; set; }

    public int Width { get; set; }

    public bool IsVisible { get; set; }

    public UserGridColumnSettings Clone()
    {
        return new UserGridColumnSettings
        {
            DisplayIndex = DisplayIndex,
            Width = Width,
            IsVisible = IsVisible,
        };
    }
}
