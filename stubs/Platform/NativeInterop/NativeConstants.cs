// Stand-in for the maker's framework: the product's registry paths and whether this is a release build.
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
