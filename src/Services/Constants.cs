/*
 * Builds full registry paths by prefixing a hive to product paths from NativeConstants:
 * current-user paths for product and settings keys, local-machine paths for environment and data
 * keys. The paths are computed once, when the type initializes.
 */
using NorveVia.Platform.NativeInterop;

namespace NorveVia.Pure.RestoreTool.Visuals.Services {
    public static class Constants
    {
        public const string HiveName = @"HKEY_CURRENT_USER\";
        public static string CurrentUserProductRegistryPath = string.Concat(HiveName, NativeConstants.ProductRegistryPath);
        public static string CurrentUserProductSettingsRegistryPath = string.Concat(HiveName, NativeConstants.ProductSettingsRegistryPath);
        public static string ProductEnvironmentRegistryPath = string.Concat(@"HKEY_LOCAL_MACHINE\", NativeConstants.ProductEnvironmentRegistryPath);
        public static string ProductDataRegistryPath = string.Concat(@"HKEY_LOCAL_MACHINE\", NativeConstants.ProductDataRegistryPath);
    }
}
