// Stand-in for the maker's framework: facts about the running Windows version.
using System;

namespace NorveVia.UI.Framework.SystemInfo
{
    public static class OperatingSystemInfo
    {
        /// <summary>Windows 7 is NT 6.1.</summary>
        public static bool IsWin7 => OperatingSystem.IsWindows() && Environment.OSVersion.Version is { Major: 6, Minor: 1 };
    }
}
