/*
 * Stacks popup windows at the bottom-right of the screen work area by kind. Alerts sit at the
 * bottom, custom notifications above visible alerts, and balloons above visible alerts and
 * notifications. A window must be registered with its kind before TryAdjustPopupWindowPlacement
 * can place it, and should be unregistered when it closes. For balloons and custom notifications,
 * the service records the Left and Top it last assigned. When an alert or notification is placed,
 * windows below it in this order are lifted above it only if they still sit where the service last
 * put them; windows that were moved since are left alone.
 */
using System.Collections.Generic;
using System.Linq;
using NorveVia.Pure.RestoreTool.Visuals.Enums;
using NorveVia.UI.Core;
using NorveVia.UI.Core.Log;
using NorveVia.UI.Framework.Exceptions;
using NorveVia.UI.Framework.Extensions.Doubles;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Log;
using NorveVia.UI.Framework.UiKit.Windows;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.PopupWindow
{
    /// <summary>
    /// Сервис позиционирования всплывающих окон.
    /// </summary>
    public sealed class PopupWindowPlacementService
    {
        #region Конструктор

        /// <summary>
        /// Инициализация сервиса.
        /// </summary>
        public PopupWindowPlacementService()
        {
            Tracer = ComponentTracer.Get(CoreTraceComponents.Drawing, this);
        }

        #endregion

        #region Публичные методы

        /// <summary>
        /// Регистрирует всплывающее окно на сервисе.
        /// </summary>
        /// <param name="popupWindow">Всплывающее окно.</param>
        /// <param name="popupWindowKind">Вид всплывающего окна.</param>
        public void RegisterPopupWindow(PopupWindow popupWindow, PopupWindowKind popupWindowKind)
        {
            Guard.ArgumentIsNotNull(popupWindow);
            // None is rejected here, so the switch below never meets it for a registered window.
            Guard.Argument(popupWindowKind != PopupWindowKind.None);

            // Registering the same window twice throws, because Dictionary.Add rejects duplicate
            // keys.
            _popupWindowKindDictionary.Add(popupWindow, popupWindowKind);
        }

        /// <summary>
        /// Позиционирует всплывающее окно, если оно было зарегистрировано на сервисе.
        /// </summary>
        /// <param name="popupWindow">Всплывающее окно, которое необходимо позиционировать.</param>
        public bool TryAdjustPopupWindowPlacement(PopupWindow popupWindow)
        {
            Guard.ArgumentIsNotNull(popupWindow);

            // Unregistered windows are left untouched, and the caller gets false.
            if (!_popupWindowKindDictionary.TryGetValue(popupWindow, out var popupWindowKind))
                return false;

            var screenService = WindowScreenMonitoringService.GetInstance(popupWindow);
            // No placement is possible until the screen monitoring service has measured the
            // screen.
            if (!screenService.IsInitialized)
                return false;

            var windowId = WindowIdFactory.GetDefaultWindowId(popupWindow);
            // Placement uses the scaled work area; the trace logs both the scaled and raw areas.
            var workArea = screenService.GetScaledWorkArea();

            Tracer.TraceMethodStart($"Window {windowId}: " +
                                    $"WorkArea={screenService.WorkArea}, ScaledWorkArea={workArea}, " +
                                    $"ActualWidth={popupWindow.ActualWidth}, ActualHeight={popupWindow.ActualHeight}, " +
                                    $"Left={popupWindow.Left}, Top={popupWindow.Top}.");

            switch (popupWindowKind)
            {
                // Example: bottom 1000, alert height 100, OffsetTop 10 gives an alert Top of 890.
                // A notification of height 80 is lifted to 810, and the returned top is the lower
                // of 890 and 810, so 810. A balloon of height 60 then goes to 750.
                case PopupWindowKind.Alert:
                    var top = AdjustAlertPlacement(popupWindow, workArea);
                    top = LiftUiCustomNotificationWindows(top);
                    LiftBalloonWindows(top);
                    break;
                case PopupWindowKind.Balloon:
                    AdjustBalloonPlacement(popupWindow, workArea);
                    break;
                // A notification goes above visible alerts, and balloons that have not been moved
                // since their last placement then go above the notification.
                case PopupWindowKind.UiCustomNotification:
                    var notificationTop = AdjustUiCustomNotificationPlacement(popupWindow, workArea);
                    LiftBalloonWindows(notificationTop);
                    break;
                case PopupWindowKind.None:
                default:
                    // Any kind outside the three handled ones is treated as a programming error.
                    throw new UnexpectedValueException(popupWindowKind);
            }

            Tracer.TraceMethodFinish($"Window {windowId}: " +
                                     $"Left={popupWindow.Left}, Top={popupWindow.Top}.");
            return true;
        }

        /// <summary>
        /// Удаляет всплывающее окно с сервиса.
        /// </summary>
        /// <param name="popupWindow">Всплывающее окно.</param>
        public void UnregisterPopupWindow(PopupWindow popupWindow)
        {
            Guard.ArgumentIsNotNull(popupWindow);

            // The indexer throws KeyNotFoundException for a window that was never registered.
            var popupWindowKind = _popupWindowKindDictionary[popupWindow];

            // Stored positions exist only for balloons and custom notifications, so only those
            // kinds have entries to drop.
            if (popupWindowKind == PopupWindowKind.Balloon)
            {
                _balloonWindowLeftDictionary.Remove(popupWindow);
                _balloonWindowTopDictionary.Remove(popupWindow);
            }

            if (popupWindowKind == PopupWindowKind.UiCustomNotification)
            {
                _uiNotificationWindowLeftDictionary.Remove(popupWindow);
                _uiNotificationWindowTopDictionary.Remove(popupWindow);
            }

            _popupWindowKindDictionary.Remove(popupWindow);
        }

        #endregion

        #region Приватное состояние

        private readonly ComponentTracer Tracer;

        /// <summary>
        /// Holds the kind of each registered window. The placement queries run over these entries
        /// to find windows of each kind.
        /// </summary>
        private readonly Dictionary<System.Windows.Window, PopupWindowKind> _popupWindowKindDictionary =
            new Dictionary<System.Windows.Window, PopupWindowKind>(new IdentityEqualityComparer());

        /// <summary>
        /// The next four dictionaries hold the Left and Top the service last assigned. They are
        /// compared with current positions to tell whether a user or other code has moved a window
        /// since.
        /// </summary>
        private readonly Dictionary<System.Windows.Window, double> _balloonWindowLeftDictionary =
            new Dictionary<System.Windows.Window, double>(new IdentityEqualityComparer());

        private readonly Dictionary<System.Windows.Window, double> _balloonWindowTopDictionary =
            new Dictionary<System.Windows.Window, double>(new IdentityEqualityComparer());

        private readonly Dictionary<System.Windows.Window, double> _uiNotificationWindowLeftDictionary =
            new Dictionary<System.Windows.Window, double>(new IdentityEqualityComparer());

        private readonly Dictionary<System.Windows.Window, double> _uiNotificationWindowTopDictionary =
            new Dictionary<System.Windows.Window, double>(new IdentityEqualityComparer());

        #endregion

        #region Вспомогательные методы

        private double AdjustAlertPlacement(PopupWindow window, System.Windows.Rect workArea)
        {
            // Right edge and bottom align to the work area, inset by the window's own offsets.
            window.Left = workArea.Right - window.ActualWidth - window.OffsetLeft;
            window.Top = workArea.Bottom - window.ActualHeight - window.OffsetTop;

            return window.Top;
        }

        private void AdjustBalloonPlacement(PopupWindow window, System.Windows.Rect workArea)
        {
            window.Left = workArea.Right - window.ActualWidth - window.OffsetLeft;
            // Example: a visible alert at Top 890 and a balloon of height 60 with bottom 1000 give
            // candidates 830 and 940. The minimum is 830, and after an OffsetTop of 10 the Top is
            // 820. The work-area candidate guarantees a value when no alert or notification is
            // visible.
            window.Top = _popupWindowKindDictionary
                             .Where(kv => (kv.Value == PopupWindowKind.Alert || kv.Value == PopupWindowKind.UiCustomNotification) && kv.Key.IsVisible)
                             .Select(kv => kv.Key.Top - window.ActualHeight)
                             .Concat(new[] { workArea.Bottom - window.ActualHeight })
                             .Min() - window.OffsetTop;

            // Records the assigned position so that later lifts can detect whether the user moved
            // this balloon.
            _balloonWindowLeftDictionary[window] = window.Left;
            _balloonWindowTopDictionary[window] = window.Top;
        }

        private double AdjustUiCustomNotificationPlacement(PopupWindow window, System.Windows.Rect workArea)
        {
            window.Left = workArea.Right - window.ActualWidth - window.OffsetLeft;
            // Same rule as for balloons, but only visible alerts push a notification upward.
            window.Top = _popupWindowKindDictionary
                             .Where(kv => kv.Value == PopupWindowKind.Alert && kv.Key.IsVisible)
                             .Select(kv => kv.Key.Top - window.ActualHeight)
                             .Concat(new[] {workArea.Bottom - window.ActualHeight})
                             .Min() - window.OffsetTop;

            _uiNotificationWindowLeftDictionary[window] = window.Left;
            _uiNotificationWindowTopDictionary[window] = window.Top;

            return window.Top;
        }

        private void LiftBalloonWindows(double windowTop)
        {
            // Lifts only balloons whose position still matches the recorded one; a balloon with no
            // record is skipped.
            var balloonWindows = _popupWindowKindDictionary
                           .Where(kv => kv.Value == PopupWindowKind.Balloon && IsBalloonPlacementRemainUnchanged(kv.Key))
                           .Select(kv => kv.Key);
            foreach (var window in balloonWindows)
            {
                // Unlike the initial placement, OffsetTop is not subtracted here, so the balloon's
                // bottom touches windowTop.
                window.Top = windowTop - window.ActualHeight;
                // Updates the record so the new position still counts as unchanged on the next
                // lift.
                _balloonWindowTopDictionary[window] = window.Top;
            }
        }

        /// <summary>
        /// Returns the highest top, meaning the smallest value, among the alert and every lifted
        /// notification. Balloons are then placed above all of them.
        /// </summary>
        private double LiftUiCustomNotificationWindows(double alertWindowTop)
        {
            var top = alertWindowTop;
            var uiCustomNotificationWindows = _popupWindowKindDictionary
                                    .Where(kv => kv.Value == PopupWindowKind.UiCustomNotification
                                                    && IsUiCustomNotificationPlacementRemainUnchanged(kv.Key))
                                    .Select(kv => kv.Key);
            foreach (var window in uiCustomNotificationWindows)
            {
                window.Top = alertWindowTop - window.ActualHeight;
                // Keeps the smaller value.
                top = window.Top < top ? window.Top : top;
                _uiNotificationWindowTopDictionary[window] = window.Top;
            }

            return top;
        }

        private bool IsBalloonPlacementRemainUnchanged(System.Windows.Window window)
        {
            // A window the service never placed has no record and therefore counts as changed.
            if (!_balloonWindowLeftDictionary.TryGetValue(window, out var left))
                return false;
            if (!_balloonWindowTopDictionary.TryGetValue(window, out var top))
                return false;

            // Uses NearlyEqual rather than == when comparing against the recorded doubles.
            return window.Left.NearlyEqual(left) && window.Top.NearlyEqual(top);
        }

        private bool IsUiCustomNotificationPlacementRemainUnchanged(System.Windows.Window window)
        {
            if (!_uiNotificationWindowLeftDictionary.TryGetValue(window, out var left))
                return false;
            if (!_uiNotificationWindowTopDictionary.TryGetValue(window, out var top))
                return false;

            // Same rule as for balloons, applied to the notification records.
            return window.Left.NearlyEqual(left) && window.Top.NearlyEqual(top);
        }

        #endregion
    }
}
