// Stand-in for the maker's native-interop layer: the product's registry paths and build mode,
// and the driver-blockings log that a host hands in.
using System.Collections.Generic;

namespace NorveVia.Platform.NativeInterop
{
    public static class NativeConstants
    {
        /// <summary>Key paths without the hive.</summary>
        public const string ProductRegistryPath = @"SOFTWARE\NorveVia\RestoreTool";
        public const string ProductSettingsRegistryPath = ProductRegistryPath + @"\Settings";
        public const string ProductEnvironmentRegistryPath = ProductRegistryPath + @"\Environment";
        public const string ProductDataRegistryPath = ProductRegistryPath + @"\Data";

#if DEBUG
        public static bool IsReleaseMode => false;
#else
        public static bool IsReleaseMode => true;
#endif
    }
}

namespace NorveVia.Platform.NativeInterop.Eka.Bl.BlockingOperaton
{
    /// <summary>One blocking by a driver, as the log reports it.</summary>
    public class DriverBlocking
    {
    }
}

namespace NorveVia.Platform.NativeInterop.Eka.Bl.DriverBlocking
{
    public interface IDriverBlockingsLog
    {
        IList<BlockingOperaton.DriverBlocking> GetLastBlockings();
    }
}
