// Stand-in for the maker's framework: path helpers over System.IO, with device paths
// (\Device\HarddiskVolumeN\...) resolved to drive letters through kernel32's QueryDosDevice.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace NorveVia.UI.Core.LongNameIO
{
    [Flags]
    public enum LongPathValidationFlags
    {
        /// <summary>The path is shorter than MAX_PATH.</summary>
        MaxPath = 1,
        /// <summary>The last segment is a valid file name.</summary>
        FileName = 2
    }

    public static class LongPath
    {
        private const int MaxPathLength = 260;
        private const string DevicePrefix = @"\Device\";

        /// <summary>A device path becomes a drive path; any other path is returned as it is. None when no drive maps the device.</summary>
        public static Option<string> TryResolveDevicePath(string path)
        {
            if (!path.StartsWith(DevicePrefix, StringComparison.OrdinalIgnoreCase))
            {
                return new Option<string>(path);
            }

            foreach (var drive in DriveInfo.GetDrives().Select(d => d.Name.TrimEnd('\\')))
            {
                var target = new StringBuilder(MaxPathLength);
                if (QueryDosDevice(drive, target, target.Capacity) == 0)
                {
                    continue;
                }

                var device = target.ToString();
                if (path.StartsWith(device + @"\", StringComparison.OrdinalIgnoreCase))
                {
                    return new Option<string>(drive + path.Substring(device.Length));
                }
            }

            return default;
        }

        public static bool IsValid(string path, LongPathValidationFlags flags)
        {
            if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }

            if (flags.HasFlag(LongPathValidationFlags.MaxPath) && path.Length >= MaxPathLength)
            {
                return false;
            }

            return !flags.HasFlag(LongPathValidationFlags.FileName)
                   || Path.GetFileName(path.TrimEnd('\\', '/')).IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public static bool IsPathRooted(string path) => Path.IsPathRooted(path);

        public static string GetParentPath(string path) => Path.GetDirectoryName(path.TrimEnd('\\', '/'));

        public static string Combine(string path1, string path2) => Path.Combine(path1, path2);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint QueryDosDevice(string deviceName, StringBuilder targetPath, int max);
    }

    public static class LongPathFile
    {
        public static bool Exists(string path) => File.Exists(path);
    }

    public static class LongPathDirectory
    {
        public static bool Exists(string path) => Directory.Exists(path);
    }
}
