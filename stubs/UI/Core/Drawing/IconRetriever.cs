// Stand-in for the maker's framework: extracts an icon from a Windows file (for example
// shell32.dll) through shell32's ExtractIconEx and turns it into a WPF image.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NorveVia.UI.Core.Drawing
{
    public static class IconRetriever
    {
        /// <summary>A negative index is a resource id, as ExtractIconEx takes it. Null when the file has no such icon.</summary>
        public static ImageSource ExtractIconFromFile(string fileName, int iconIndex, bool isLarge)
        {
            var large = new IntPtr[1];
            var small = new IntPtr[1];
            if (ExtractIconEx(fileName, iconIndex, isLarge ? large : null, isLarge ? null : small, 1) == 0)
            {
                return null;
            }

            var handle = isLarge ? large[0] : small[0];
            if (handle == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                var source = Imaging.CreateBitmapSourceFromHIcon(handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                source.Freeze();
                return source;
            }
            finally
            {
                DestroyIcon(handle);
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint ExtractIconEx(string fileName, int iconIndex, IntPtr[] largeIcons, IntPtr[] smallIcons, uint icons);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr icon);
    }
}
