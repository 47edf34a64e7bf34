// Stand-in for the maker's framework: gives a window the main window's icon or the program file's own.
using System;
using System.Windows;
using NorveVia.UI.Core.Drawing;

namespace NorveVia.UI.Core.Navigation
{
    public static class WindowIconManager
    {
        /// <summary>Gives the window the main window's icon, or else the program file's own.</summary>
        public static void SetWindowIcon(Window window)
        {
            window.Icon ??= Application.Current?.MainWindow?.Icon
                            ?? (Environment.ProcessPath is { } path ? IconRetriever.ExtractIconFromFile(path, 0, true) : null);
        }
    }
}
