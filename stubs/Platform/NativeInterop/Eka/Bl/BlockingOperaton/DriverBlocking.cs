// Stand-in for the maker's framework: one blocking by a driver, as the driver-blockings log reports it.
namespace NorveVia.Platform.NativeInterop.Eka.Bl.BlockingOperaton
{
    /// <summary>One blocking by a driver, as the log reports it.</summary>
    public class DriverBlocking
    {
    }
}
