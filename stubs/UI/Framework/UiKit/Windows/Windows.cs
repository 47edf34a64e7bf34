// Stand-in for the maker's framework: per-window screen monitoring (work area of the window's monitor
// through user32, DPI and resolution changes), window ids for logs and DPI helpers.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Win32;

namespace NorveVia.UI.Framework.UiKit.Windows
{
    public class WindowScreenMonitoringService
    {
        private static readonly ConditionalWeakTable<Window, WindowScreenMonitoringService> Instances = new();
        private readonly Window _window;
        private Action _whenInitialized;

        private WindowScreenMonitoringService(Window window)
        {
            _window = window;
            if (new WindowInteropHelper(window).Handle != IntPtr.Zero)
            {
                Initialize();
            }
            else
            {
                window.SourceInitialized += (_, _) => Initialize();
            }

            window.DpiChanged += (_, _) =>
            {
                UpdateWorkArea();
                WindowDpiChanged?.Invoke(this, EventArgs.Empty);
            };
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
            window.Closed += (_, _) => SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
        }

        public event EventHandler WindowDpiChanged;

        public event EventHandler ScreenResolutionChanged;

        public bool IsInitialized { get; private set; }

        /// <summary>Work area of the window's monitor, in device pixels.</summary>
        public Rect WorkArea { get; private set; }

        public static WindowScreenMonitoringService GetInstance(Window window) => Instances.GetValue(window, w => new WindowScreenMonitoringService(w));

        /// <summary>The work area in device-independent units of the window's DPI.</summary>
        public Rect GetScaledWorkArea()
        {
            var dpi = VisualTreeHelper.GetDpi(_window);
            return new Rect(WorkArea.X / dpi.DpiScaleX, WorkArea.Y / dpi.DpiScaleY, WorkArea.Width / dpi.DpiScaleX, WorkArea.Height / dpi.DpiScaleY);
        }

        /// <summary>Runs the action once the work area is known: at once, or when the window gets its handle.</summary>
        public void WhenInitialized(Action action)
        {
            if (IsInitialized)
            {
                action();
            }
            else
            {
                _whenInitialized += action;
            }
        }

        private void Initialize()
        {
            UpdateWorkArea();
            IsInitialized = true;
            Interlocked.Exchange(ref _whenInitialized, null)?.Invoke();
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            _window.Dispatcher.BeginInvoke(() =>
            {
                UpdateWorkArea();
                ScreenResolutionChanged?.Invoke(this, EventArgs.Empty);
            });
        }

        private void UpdateWorkArea()
        {
            var monitor = MonitorFromWindow(new WindowInteropHelper(_window).Handle, MonitorDefaultToNearest);
            var info = new MonitorInfo { Size = Marshal.SizeOf<MonitorInfo>() };
            if (GetMonitorInfo(monitor, ref info))
            {
                WorkArea = new Rect(info.Work.Left, info.Work.Top, info.Work.Right - info.Work.Left, info.Work.Bottom - info.Work.Top);
            }
        }

        private const int MonitorDefaultToNearest = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeRect
        {
            public int Left, Top, Right, Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MonitorInfo
        {
            public int Size;
            public NativeRect Monitor;
            public NativeRect Work;
            public int Flags;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr window, int flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MonitorInfo info);
    }

    public static class WindowIdFactory
    {
        private static readonly ConditionalWeakTable<Window, string> Ids = new();
        private static int _lastId;

        /// <summary>The window's type name and a number given on first request, e.g. "PopupWindow#3".</summary>
        public static string GetDefaultWindowId(Window window)
            => Ids.GetValue(window, w => $"{w.GetType().Name}#{Interlocked.Increment(ref _lastId)}");
    }

    public static class DpiExtensions
    {
        /// <summary>Device pixels for a length given at the default 96 DPI.</summary>
        public static double TranslateToDefaultDpiX(this Visual visual, double value) => value * VisualTreeHelper.GetDpi(visual).DpiScaleX;

        public static double TranslateToDefaultDpiY(this Visual visual, double value) => value * VisualTreeHelper.GetDpi(visual).DpiScaleY;

        public static double GetCurrentDpiX(this Visual visual) => VisualTreeHelper.GetDpi(visual).PixelsPerInchX;

        public static double GetCurrentDpiY(this Visual visual) => VisualTreeHelper.GetDpi(visual).PixelsPerInchY;
    }
}
