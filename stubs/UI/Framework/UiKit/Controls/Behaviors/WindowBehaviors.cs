// Stand-in for the maker's framework: behaviours that drag a window and toggle it between maximized and
// normal on a double click.
using System.Windows;
using System.Windows.Input;
using NorveVia.UI.Framework.UiKit.Interactivity.Core;

namespace NorveVia.UI.Framework.UiKit.Controls.Behaviors
{
    /// <summary>Drags the element's window while the left button is held on the element.</summary>
    public class WindowDragBehavior : Behavior
    {
        protected override void OnAttached() => ((UIElement)AssociatedObject).MouseLeftButtonDown += OnMouseLeftButtonDown;

        protected override void OnDetaching() => ((UIElement)AssociatedObject).MouseLeftButtonDown -= OnMouseLeftButtonDown;

        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1 && Window.GetWindow((DependencyObject)sender) is { } window)
            {
                window.DragMove();
            }
        }
    }

    /// <summary>Toggles the element's window between Maximized and Normal on a double click.</summary>
    public class WindowMaximizeOnDoubleClickBehavior : Behavior
    {
        protected override void OnAttached() => ((UIElement)AssociatedObject).MouseLeftButtonDown += OnMouseLeftButtonDown;

        protected override void OnDetaching() => ((UIElement)AssociatedObject).MouseLeftButtonDown -= OnMouseLeftButtonDown;

        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && Window.GetWindow((DependencyObject)sender) is { ResizeMode: not ResizeMode.NoResize } window)
            {
                window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                e.Handled = true;
            }
        }
    }
}
