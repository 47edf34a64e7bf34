/*
 * Attached properties that let bindings drive a WPF window's lifecycle: setting DialogResult,
 * closing, blocking or intercepting close, hiding and showing, and closing automatically after a
 * timeout. Most callbacks find the host window with Window.GetWindow, while the auto-close
 * callbacks cast the target itself to Window. Per-window state is stored as further attached
 * properties on the window: the set of elements with OnClosing commands and the current auto-close
 * DispatcherTimer. AutoClose and a nonzero CloseTimeout together create the timer, whose tick runs
 * OnAutoClosing and then closes the window. AutoCloseType and RunAfterSetFocus are read only when
 * that timer is created, so they must be set before AutoClose or CloseTimeout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using NorveVia.Pure.RestoreTool.Visuals.Log;
using NorveVia.UI.Core;
using NorveVia.UI.Framework.Log;

namespace NorveVia.Pure.RestoreTool.Visuals.AttachedBehaviors
{
	public static class WindowCloseBehavior
	{
		private static readonly ComponentTracer Tracer = ComponentTracer.Get(CoreVisualsTraceComponents.Controls);

		/// <summary>
		/// Setting this on any element inside a window copies the value to Window.DialogResult; if
		/// the element is not yet in a window, the value is ignored.
		/// </summary>
		public static readonly DependencyProperty DialogResultProperty = DependencyProperty.RegisterAttached(
			"DialogResult",
			typeof(bool?),
			typeof(WindowCloseBehavior),
			new UIPropertyMetadata(null, DialogResultChanged));

		/// <summary>
		/// When true, StopTimer returns early, so activation or mouse entry never pauses the
		/// auto-close countdown.
		/// </summary>
		public static readonly DependencyProperty IsAutotestEnvironmentProperty = DependencyProperty.RegisterAttached(
			"IsAutotestEnvironment",
			typeof(bool),
			typeof(WindowCloseBehavior),
			new UIPropertyMetadata(false));

		/// <summary>
		/// Only a change to true closes the window, and the callback fires only when the value
		/// changes, so closing again needs a reset to false first.
		/// </summary>
		public static readonly DependencyProperty CloseFlagProperty = DependencyProperty.RegisterAttached(
			"CloseFlag",
			typeof(bool),
			typeof(WindowCloseBehavior),
			new UIPropertyMetadata(false, CloseFlagChanged));

		/// <summary>
		/// True subscribes a handler that cancels every Closing event of the host window; false
		/// removes one subscription. Each element set to true adds its own subscription.
		/// </summary>
		public static readonly DependencyProperty CancelClosingProperty = DependencyProperty.RegisterAttached(
			"CancelClosing",
			typeof(bool),
			typeof(WindowCloseBehavior),
			new UIPropertyMetadata(false, CancelClosingChanged));

		/// <summary>
		/// Command executed with the window's CancelEventArgs when it closes, so it can set Cancel
		/// to keep the window open.
		/// </summary>
		public static readonly DependencyProperty OnClosingProperty = DependencyProperty.RegisterAttached(
			"OnClosing",
			typeof(ICommand),
			typeof(WindowCloseBehavior),
			new UIPropertyMetadata(OnClosingChanged));

		/// <summary>
		/// Per-window set of weak references to elements that have OnClosing set, so registration
		/// alone does not keep them alive; the window's Closing handler is attached only while this
		/// set is non-empty.
		/// </summary>
		private static readonly DependencyProperty OnClosingEventHandlers = DependencyProperty.RegisterAttached(
			"OnClosingEventHandlers",
			typeof(HashSet<WeakReference<DependencyObject>>),
			typeof(WindowCloseBehavior));

		/// <summary>
		/// Keeps window visibility and the flag in sync both ways: true hides the window, false
		/// shows it, and outside visibility changes are written back.
		/// </summary>
		public static readonly DependencyProperty HideFlagProperty = DependencyProperty.RegisterAttached(
			"HideFlag",
			typeof(bool),
			typeof(WindowCloseBehavior),
			new UIPropertyMetadata(OnHideFlagChanged));

		/// <summary>
		/// True creates the auto-close timer when CloseTimeout is nonzero; false destroys the timer
		/// and its event subscriptions.
		/// </summary>
		public static readonly DependencyProperty AutoCloseProperty = DependencyProperty.RegisterAttached(
			"AutoClose",
			typeof(bool),
			typeof(WindowCloseBehavior),
			new PropertyMetadata(false, OnAutoCloseChanged));

		public static readonly DependencyProperty AutoCloseTypeProperty = DependencyProperty.RegisterAttached(
			"AutoCloseType",
			typeof(AutoCloseType),
			typeof(WindowCloseBehavior),
			new PropertyMetadata(AutoCloseType.LostFocus));

		/// <summary>
		/// Command executed with a null parameter when the timer elapses, just before the window
		/// closes.
		/// </summary>
		public static readonly DependencyProperty OnAutoClosingProperty = DependencyProperty.RegisterAttached(
			"OnAutoClosing",
			typeof(ICommand),
			typeof(WindowCloseBehavior));

		/// <summary>
		/// When true at timer creation, the countdown does not start at once but waits for the
		/// first Deactivated or MouseLeave.
		/// </summary>
		public static readonly DependencyProperty RunAfterSetFocusProperty = DependencyProperty.RegisterAttached(
			"RunAfterSetFocus",
			typeof(bool),
			typeof(WindowCloseBehavior),
			new PropertyMetadata(false, OnRunAfterSetFocusChanged));

		/// <summary>
		/// Holds the window's current auto-close timer; null whenever auto-close is off.
		/// </summary>
		public static readonly DependencyProperty TimerProperty = DependencyProperty.RegisterAttached(
			"Timer",
			typeof(DispatcherTimer),
			typeof(WindowCloseBehavior),
			new PropertyMetadata(null));

		/// <summary>
		/// Auto-close delay in whole seconds; 0 disables auto-close. For example, 15 gives a
		/// 15-second timer interval.
		/// </summary>
		public static readonly DependencyProperty CloseTimeoutProperty = DependencyProperty.RegisterAttached(
			"CloseTimeout",
			typeof(uint),
			typeof(WindowCloseBehavior),
			new PropertyMetadata(0u, OnTimeoutChanged));

		#region Поведение закрытия окна по результату

		/// <summary>
		/// Обработчик изменения значения свойства DialogResult на UIElement
		/// </summary>
		/// <param name="d">DependencyObject</param>
		/// <param name="e">Параметры события DependencyPropertyChangedEventArgs</param>
		private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var window = Window.GetWindow(d);

			if (window != null)
			{
				// WPF throws InvalidOperationException unless the window was opened with
				// ShowDialog; a non-null value also closes the dialog.
				window.DialogResult = (bool?) e.NewValue;
			}
		}

		/// <summary>
		/// Вставляет данные в значение присоединенного свойства DialogResult
		/// </summary>
		/// <param name="obj">DependencyObject</param>
		/// <returns>Объект</returns>
		public static bool? GetDialogResult(DependencyObject obj)
		{
			return (bool?) obj.GetValue(DialogResultProperty);
		}

		/// <summary>
		/// Устанавливает присоединенное свойство DialogResult с заданным значением value, определенным для параметра obj
		/// </summary>
		/// <param name="obj">DependencyObject</param>
		/// <param name="value">Объект</param>
		public static void SetDialogResult(DependencyObject obj, bool? value)
		{
			obj.SetValue(DialogResultProperty, value);
		}

		#endregion

		public static bool GetIsAutotestEnvironment(DependencyObject d)
		{
			return (bool) d.GetValue(IsAutotestEnvironmentProperty);
		}

		public static void SetIsAutotestEnvironment(DependencyObject d, bool value)
		{
			d.SetValue(IsAutotestEnvironmentProperty, value);
		}

		#region Поведение закрытия окна по флагу

		/// <summary>
		/// Обработчик изменения значения свойства CloseFlag на UIElement
		/// </summary>
		/// <param name="d">DependencyObject</param>
		/// <param name="e">Параметры события DependencyPropertyChangedEventArgs</param>
		private static void CloseFlagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// A false value is ignored, so the flag never reopens a window.
			if ((bool) e.NewValue)
			{
				Tracer.TraceInformation("CloseFlag changed to true -> Close Window");
				// CloseWindow returns without action if the element has no host window.
				CloseWindow(Window.GetWindow(d));
			}
		}

		/// <summary>
		/// Вставляет данные в значение присоединенного свойства CloseFlag
		/// </summary>
		/// <param name="d">DependencyObject</param>
		/// <returns>Объект</returns>
		public static bool GetCloseFlag(DependencyObject d)
		{
			return (bool) d.GetValue(CloseFlagProperty);
		}

		/// <summary>
		/// Устанавливает присоединенное свойство CloseFlag с заданным значением value, определенным для параметра d
		/// </summary>
		/// <param name="d">DependencyObject</param>
		/// <param name="value">Объект</param>
		public static void SetCloseFlag(DependencyObject d, bool value)
		{
			d.SetValue(CloseFlagProperty, value);
		}

		#endregion

		#region Поведение запрета закрытия окна

		/// <summary>
		/// Обработчик изменения значения свойства CancelClosing на UIElement
		/// </summary>
		/// <param name="d">DependencyObject</param>
		/// <param name="e">Параметры события DependencyPropertyChangedEventArgs</param>
		private static void CancelClosingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var window = Window.GetWindow(d);

			if (window == null)
			{
				return;
			}

			if ((bool) e.NewValue)
			{
				// The handler is static, so the same delegate is added each time; removing it once
				// leaves any other subscriptions in place.
				window.Closing += CancelClosing;
			}
			else
			{
				window.Closing -= CancelClosing;
			}
		}

		/// <summary>
		/// Метод отмены закрытия окна
		/// </summary>
		/// <param name="sender">Объект - окно</param>
		/// <param name="cancelEventArgs">Параметры события</param>
		private static void CancelClosing(object sender, CancelEventArgs cancelEventArgs)
		{
			Tracer.TraceInformation($"Window {sender.GetType().Name} close canceled");
			cancelEventArgs.Cancel = true;
		}

		/// <summary>
		/// Возвращает присоединенное свойство CancelClosing
		/// </summary>
		/// <param name="d">DependencyObject</param>
		/// <returns>Объект</returns>
		public static bool GetCancelClosing(DependencyObject d)
		{
			return (bool) d.GetValue(CancelClosingProperty);
		}

		/// <summary>
		/// Устанавливает присоединенное свойство CancelClosing с заданным значением value, определенным для параметра d
		/// </summary>
		/// <param name="d">DependencyObject</param>
		/// <param name="value">Объект</param>
		public static void SetCancelClosing(DependencyObject d, bool value)
		{
			d.SetValue(CancelClosingProperty, value);
		}

		#endregion

		#region Поведение пользовательского закрытия окна

		private static void OnClosingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var window = Window.GetWindow(d);
			if (window == null)
			{
				return;
			}

			var eventHandlers =
				(HashSet<WeakReference<DependencyObject>>) window.GetValue(OnClosingEventHandlers);

			if (eventHandlers == null)
			{
				eventHandlers = new HashSet<WeakReference<DependencyObject>>();
				window.SetValue(OnClosingEventHandlers, eventHandlers);
			}

			// The count is captured before editing so the code can detect an empty-to-non-empty
			// change (subscribe) and a non-empty-to-empty change (unsubscribe), keeping at most
			// one OnWindowClosing subscription per window.
			bool hasAnyHandlers = eventHandlers.Any();
			// Drops any existing entry for this element, so setting a new command does not
			// register it twice; entries whose targets were collected are left for OnWindowClosing
			// to prune.
			eventHandlers.RemoveWhere(w => w.TryGetTarget(out var obj) && obj == d);

			// A null command only unregisters the element.
			if (e.NewValue != null)
			{
				eventHandlers.Add(new WeakReference<DependencyObject>(d));
			}

			bool newHasAnyHandlers = eventHandlers.Any();
			if (newHasAnyHandlers)
			{
				if (!hasAnyHandlers)
				{
					window.Closing += OnWindowClosing;
				}
			}
			else
			{
				if (hasAnyHandlers)
				{
					window.Closing -= OnWindowClosing;
				}
			}
		}

		private static void OnWindowClosing(object sender, CancelEventArgs cancelEventArgs)
		{
			var window = (Window) sender;
			if (window == null)
			{
				return;
			}
			var eventHandlers =
				(HashSet<WeakReference<DependencyObject>>) window.GetValue(OnClosingEventHandlers);

			// Prunes entries whose elements were collected; if none remain, the handler detaches
			// itself and the close proceeds.
			eventHandlers.RemoveWhere(w => !w.TryGetTarget(out _));
			if (!eventHandlers.Any())
			{
				window.Closing -= OnWindowClosing;
				return;
			}

			// Set order is unspecified, and all commands share one CancelEventArgs, so any of them
			// can cancel the close.
			foreach (var weakReference in eventHandlers)
			{
				if (!weakReference.TryGetTarget(out var dependencyObject))
				{
					continue;
				}

				CustomCloseCommand(dependencyObject, cancelEventArgs);
			}
		}

		private static void CustomCloseCommand(DependencyObject element, CancelEventArgs args)
		{
			// Reads the element's OnClosing command, checks CanExecute with null rather than the
			// args, then executes it with the closing args.
			element
				.Optional()
				.Lift(GetOnClosing)
				.If(c => c.CanExecute(null))
				.Do(c => c.Execute(args));
		}

		public static ICommand GetOnClosing(DependencyObject d)
		{
			return (ICommand) d.GetValue(OnClosingProperty);
		}

		public static void SetOnClosing(DependencyObject d, ICommand value)
		{
			d.SetValue(OnClosingProperty, value);
		}

		#endregion

		#region Поведение скрытия окна

		private static void OnHideFlagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Ignores a cleared value; only explicit true or false changes visibility.
			if (d == null || e.NewValue == null)
			{
				return;
			}

			var window = Window.GetWindow(d);
			if (window == null)
			{
				return;
			}

			// Detaching before changing Visibility stops this change from re-entering the
			// sync-back handler; reattaching afterwards keeps exactly one subscription however
			// often the flag changes.
			window.IsVisibleChanged -= OnWindowIsVisibleChanged;

			bool newHideFlag = (bool) e.NewValue;
			// Collapsed also counts as hidden. For example, flag true and Visibility Visible gives
			// false != true, so the window is set to Hidden.
			bool isHidden = window.Visibility != Visibility.Visible;

			if (isHidden != newHideFlag)
			{
				window.Visibility = newHideFlag
					? Visibility.Hidden
					: Visibility.Visible;
			}

			window.IsVisibleChanged += OnWindowIsVisibleChanged;
		}

		private static void OnWindowIsVisibleChanged(
			object sender,
			DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			//Пользователь может свернуть окно или как-то его свернуть
			//Обновляем зависимое свойство, так как вьюмодель не знает про изменение
			var window = (Window) sender;
			if (window == null)
			{
				return;
			}

			// Reads and writes HideFlag on the window object itself. Writing it re-enters
			// OnHideFlagChanged, which finds the state already matching and leaves Visibility
			// alone.
			bool hideFlag = GetHideFlag(window);
			bool isHidden = window.Visibility != Visibility.Visible;
			if (isHidden != hideFlag)
			{
				SetHideFlag(window, isHidden);
			}
		}

		public static bool GetHideFlag(DependencyObject d)
		{
			return (bool) d.GetValue(HideFlagProperty);
		}

		public static void SetHideFlag(DependencyObject d, bool value)
		{
			d.SetValue(HideFlagProperty, value);
		}

		#endregion

		#region Autoclose

		public static void SetAutoClose(Window window, bool value)
		{
			window.SetValue(AutoCloseProperty, value);
		}

		public static bool GetAutoClose(Window window)
		{
			return (bool) window.GetValue(AutoCloseProperty);
		}

		private static void OnAutoCloseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			bool autoClose = (bool) e.NewValue;
			// The target must be a Window; the cast throws otherwise.
			var window = (Window) d;

			Tracer.TraceInformation($"window '{window}' autoclose is {autoClose}");

			if (autoClose)
			{
				// With a timeout of 0, no timer is created yet; a later nonzero CloseTimeout
				// creates it.
				EnableAutoClose(window, autoClose, GetCloseTimeout(window));
			}
			else
			{
				DestroyTimer(window);
			}
		}

		public static AutoCloseType GetAutoCloseType(DependencyObject obj)
		{
			return (AutoCloseType) obj.GetValue(AutoCloseTypeProperty);
		}

		public static void SetAutoCloseType(DependencyObject obj, AutoCloseType value)
		{
			obj.SetValue(AutoCloseTypeProperty, value);
		}

		public static ICommand GetOnAutoClosing(DependencyObject d)
		{
			return (ICommand) d.GetValue(OnAutoClosingProperty);
		}

		public static void SetOnAutoClosing(DependencyObject d, ICommand value)
		{
			d.SetValue(OnAutoClosingProperty, value);
		}

		private static void ExecuteOnAutoClosingCommand(Window window)
		{
			window
				.Optional()
				.Lift(GetOnAutoClosing)
				.If(c => c.CanExecute(null))
				.Do(c => c.Execute(null));
		}

		private static void OnRunAfterSetFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var window = (Window) d;
			var timer = GetTimer(window);
			Tracer.TraceInformation($"{window}: run after set focus: {e.NewValue}");
			// If the window is inactive when the flag turns true, a running countdown is paused
			// until the next restart event.
			if (timer != null && timer.IsEnabled && (bool) e.NewValue && !window.IsActive)
			{
				timer.Stop();
			}
		}

		public static void SetRunAfterSetFocus(Window window, bool value)
		{
			window.SetValue(RunAfterSetFocusProperty, value);
		}

		public static bool GetRunAfterSetFocus(Window window)
		{
			return (bool) window.GetValue(RunAfterSetFocusProperty);
		}

		private static void SetTimer(Window window, DispatcherTimer value)
		{
			window.SetValue(TimerProperty, value);
		}

		private static DispatcherTimer GetTimer(Window window)
		{
			return (DispatcherTimer) window.GetValue(TimerProperty);
		}

		public static void SetCloseTimeout(UIElement element, uint value)
		{
			element.SetValue(CloseTimeoutProperty, value);
		}

		public static uint GetCloseTimeout(UIElement element)
		{
			return (uint) element.GetValue(CloseTimeoutProperty);
		}

		private static void OnTimeoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The timeout may be set through a UIElement, but this cast requires a Window.
			var window = (Window) d;
			var timeout = (uint) e.NewValue;

			Tracer.TraceInformation($"Close timeout for  window '{window}' changed to {timeout}");

			// Destroying first makes a new timeout replace the timer and its subscriptions rather
			// than add to them. For example, changing 10 to 30 stops and unhooks the 10-second
			// timer and then creates a 30-second one if AutoClose is true.
			DestroyTimer(window);
			EnableAutoClose(window, GetAutoClose(window), timeout);
		}

		private static void StopTimer(object sender, EventArgs args)
		{
			if (GetIsAutotestEnvironment((Window) sender))
			{
				Tracer.TraceInformation("Skip stopping autoclose timer in autotest envrionment");
				return;
			}
			GetTimer((Window) sender)
				.Optional()
				.Do(timer => timer.Stop());

			// Regex.Escape turns line breaks in the stack trace into escape sequences, so the log
			// entry stays on one line.
			Tracer.TraceInformation($"{sender}: autoclose aborted, stack trace: {Regex.Escape(Environment.StackTrace)}");
		}

		private static void StartTimer(object sender, EventArgs e)
		{
			var window = (Window) sender;
			var autoCloseType = GetAutoCloseType(window);
			// Under LostFocus or Both, the timer restarts only while the window is inactive, so
			// with Both a mouse leaving the focused window keeps it paused. MouseLeave alone
			// restarts it on any trigger.
			if (!window.IsActive || autoCloseType == AutoCloseType.MouseLeave)
			{
				Tracer.TraceInformation($"{sender}: autoclose in {GetCloseTimeout(window)}");
				GetTimer(window)
					.Optional()
					.Do(timer => timer.Start());
			}
		}

		private static void CloseWindow(Window window)
		{
			if (window == null)
			{
				return;
			}

			// Removing the timer first stops its tick and event handlers from acting on a window
			// that is closing.
			DestroyTimer(window);
			window.Close();
		}

		private static void DestroyTimer(Window window)
		{
			// With no timer, nothing was subscribed. Otherwise all four handlers are removed
			// whatever the AutoCloseType, since removing an unsubscribed handler does nothing.
			var timer = GetTimer(window);
			if (timer == null)
			{
				return;
			}

			timer.Stop();
			window.Activated -= StopTimer;
			window.Deactivated -= StartTimer;
			window.MouseEnter -= StopTimer;
			window.MouseLeave -= StartTimer;
			SetTimer(window, null);
		}

		private static void EnableAutoClose(Window window, bool autoClose, uint timeout)
		{
			// Both conditions are required, so AutoClose and CloseTimeout may be set in either
			// order.
			if (!autoClose || timeout == 0)
			{
				return;
			}

			var timer = new DispatcherTimer(
				DispatcherPriority.Normal) { Interval = TimeSpan.FromSeconds(timeout) };
			// CloseWindow destroys this timer, so the tick fires at most once.
			timer.Tick += (sender, args) =>
			{
				Tracer.TraceInformation($"{window}: autoclose timer is elapsed");
				ExecuteOnAutoClosingCommand(window);
				CloseWindow(window);
			};

			SetTimer(window, timer);

			// The type is read only here, so changing AutoCloseType later has no effect until the
			// timer is rebuilt.
			switch (GetAutoCloseType(window))
			{
				case AutoCloseType.LostFocus:
					window.Activated += StopTimer;
					window.Deactivated += StartTimer;
					break;

				case AutoCloseType.MouseLeave:
					window.MouseEnter += StopTimer;
					window.MouseLeave += StartTimer;
					break;

				case AutoCloseType.Both:
					window.MouseEnter += StopTimer;
					window.MouseLeave += StartTimer;
					window.Activated += StopTimer;
					window.Deactivated += StartTimer;
					break;
			}

			// Without RunAfterSetFocus, the countdown starts at once, even while the window is
			// active or under the mouse.
			if (!GetRunAfterSetFocus(window))
			{
				timer.Start();
				Tracer.TraceInformation("autoclose timer started");
			}
		}

		#endregion
	}
}
