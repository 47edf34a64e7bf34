// Stand-in for the maker's framework: the system metrics asked of user32.
namespace NorveVia.UI.Framework.NativeMethods.Api.User32.Enums
{
    public enum SystemMetric
    {
        SmShuttingdown = 0x2000
    }
}
