// Stand-in for the maker's framework: the names of the 16-pixel icons.
namespace NorveVia.UI.Framework.UiKit.Icons
{
    public enum UIKitIcon_16
    {
        None
    }
}
