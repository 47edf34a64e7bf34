// Stand-in for the maker's framework: the visual state of every button, kept up to date for templates.
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace NorveVia.UI.Framework.UiKit.Controls.VisualStates
{
    public enum VisualState
    {
        Normal,
        Hover,
        Pressed,
        Disabled
    }

    /// <summary>
    /// State is kept up to date on every ButtonBase from its first Loaded: Disabled, Pressed, Hover
    /// or Normal, in that order of precedence.
    /// </summary>
    public static class StateService
    {
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.RegisterAttached("State", typeof(VisualState), typeof(StateService), new PropertyMetadata(VisualState.Normal));

        /// <summary>
        /// Runs when this assembly loads, before any button's first Loaded; not where WPF is missing
        /// (the tests load this assembly on plain .NET).
        /// </summary>
#pragma warning disable CA2255 // the class handlers must be in place before the first button loads
        [ModuleInitializer]
        internal static void RegisterWhereWpfRuns()
#pragma warning restore CA2255
        {
            if (Type.GetType("System.Windows.Controls.Primitives.ButtonBase, PresentationFramework", false) != null)
            {
                RegisterClassHandlers();
            }
        }

        private static void RegisterClassHandlers()
        {
            foreach (var routedEvent in new[] { UIElement.MouseEnterEvent, UIElement.MouseLeaveEvent, UIElement.PreviewMouseDownEvent, UIElement.PreviewMouseUpEvent, FrameworkElement.LoadedEvent })
            {
                EventManager.RegisterClassHandler(typeof(ButtonBase), routedEvent, new RoutedEventHandler((s, _) => Update((ButtonBase)s)), true);
            }

            EventManager.RegisterClassHandler(typeof(ButtonBase), FrameworkElement.LoadedEvent, new RoutedEventHandler((s, _) =>
            {
                var button = (ButtonBase)s;
                button.IsEnabledChanged -= OnIsEnabledChanged;
                button.IsEnabledChanged += OnIsEnabledChanged;
            }));
        }

        public static void SetState(DependencyObject obj, VisualState value) => obj.SetValue(StateProperty, value);

        private static void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) => Update((ButtonBase)sender);

        private static void Update(ButtonBase button)
        {
            // The pressed state is read after the button has handled the mouse.
            button.Dispatcher.BeginInvoke(() => SetState(button,
                !button.IsEnabled ? VisualState.Disabled
                : button.IsPressed ? VisualState.Pressed
                : button.IsMouseOver ? VisualState.Hover
                : VisualState.Normal), DispatcherPriority.Input);
        }
    }
}
