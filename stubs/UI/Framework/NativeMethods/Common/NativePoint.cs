// Stand-in for the maker's framework: a point as native calls take it.
using System.Runtime.InteropServices;

namespace NorveVia.UI.Framework.NativeMethods.Common
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NativePoint
    {
        public int X;
        public int Y;
    }
}
