/*
 * Window whose on-screen position is managed by a shared placement service rather than by itself.
 * On Loaded it registers itself under its kind with that service and, when Unloaded, unregisters.
 * While it is loaded, DPI changes, screen-resolution changes, the monitoring service's
 * initialization and each render-size change all funnel into AdjustWindowPosition, which asks the
 * service to re-place the window.
 */
using System;
using System.Windows;
using NorveVia.UI.Core.Navigation;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.UiKit.Windows;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.PopupWindow
{
    public class PopupWindow : Window
    {
        private double _offsetTop;
        private double _offsetLeft;

        private WindowScreenMonitoringService _windowService;
        private readonly PopupWindowPlacementService _popupWindowPlacementService;

        public PopupWindow(PopupWindowPlacementService popupWindowPlacementService, PopupWindowKind popupWindowKind)
        {
            Guard.ArgumentIsNotNull(popupWindowPlacementService, null, nameof(popupWindowPlacementService));

            _popupWindowPlacementService = popupWindowPlacementService;
            // Manual startup stops WPF from centering the window and leaves its Left/Top as they
            // are set.
            WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            // Registration and monitoring start only once the window is loaded, and registration
            // is undone on Unloaded, so the service tracks only loaded windows.
            Loaded += (_, _) =>
            {
                popupWindowPlacementService.RegisterPopupWindow(this, popupWindowKind);

                _windowService = WindowScreenMonitoringService.GetInstance(this);
                _windowService.WindowDpiChanged += (_, _) => AdjustWindowPosition();
                _windowService.ScreenResolutionChanged += (_, _) => AdjustWindowPosition();
                // Gives the first placement once monitoring is ready; later placements come from
                // the DPI, resolution and size events.
                _windowService.WhenInitialized(() => AdjustWindowPosition());
            };
            Unloaded += (_, _) =>
            {
                popupWindowPlacementService.UnregisterPopupWindow(this);
            };
            WindowIconManager.SetWindowIcon(this);
        }

        public double OffsetTop
        {
            get => _offsetTop;
            // Negative offsets are clamped to zero; e.g. setting -12 stores 0, while setting 8
            // stores 8.
            protected set => _offsetTop = Math.Max(value, 0);
        }

        public double OffsetLeft
        {
            get => _offsetLeft;
            protected set => _offsetLeft = Math.Max(value, 0);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Runs after the base handling, so each change in rendered size is followed by a new
            // placement attempt.
            AdjustWindowPosition();
        }

        /// <summary>
        /// Single entry point for every re-placement; the result of the service's attempt is not
        /// used here.
        /// </summary>
        protected void AdjustWindowPosition()
        {
            _popupWindowPlacementService.TryAdjustPopupWindowPlacement(this);
        }
    }
}
