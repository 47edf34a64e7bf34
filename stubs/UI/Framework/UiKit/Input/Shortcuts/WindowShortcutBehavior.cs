// Stand-in for the maker's framework: the search shortcut (Ctrl+F), raised as an event on the window.
using System.Windows;
using System.Windows.Input;

namespace NorveVia.UI.Framework.UiKit.Input.Shortcuts
{
    /// <summary>ShortcutEvent is raised on a window when the search shortcut, Ctrl+F, is pressed in it.</summary>
    public static class WindowShortcutBehavior
    {
        public static readonly RoutedEvent ShortcutEvent =
            EventManager.RegisterRoutedEvent("Shortcut", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowShortcutBehavior));

        static WindowShortcutBehavior()
        {
            EventManager.RegisterClassHandler(typeof(Window), Keyboard.KeyDownEvent, new KeyEventHandler(OnKeyDown));
        }

        private static void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ((Window)sender).RaiseEvent(new RoutedEventArgs(ShortcutEvent, sender));
                e.Handled = true;
            }
        }
    }
}
