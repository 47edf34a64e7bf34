// Stand-in for the maker's framework: user32 functions through P/Invoke.
using System.Runtime.InteropServices;
using NorveVia.UI.Framework.NativeMethods.Api.User32.Enums;
using NorveVia.UI.Framework.NativeMethods.Common;

namespace NorveVia.UI.Framework.NativeMethods.Api.User32
{
    public static class User32Dll
    {
        [DllImport("user32.dll")]
        public static extern uint GetDoubleClickTime();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(ref NativePoint point);

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(SystemMetric metric);
    }
}
