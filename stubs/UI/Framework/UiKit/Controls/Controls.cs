// Stand-in for the maker's framework: small controls and types of the UI kit (the search box, a
// button that opens its context menu, the text-input placeholder and flow types, the 16-pixel icon
// names) and the attached properties that templates read: the visual state of a button
// (StateService) and the brush of a vector image (ImageProps).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace NorveVia.UI.Framework.UiKit.Controls
{
    /// <summary>Placeholder text shown by a text input while it is empty.</summary>
    public class TextInputLocPlaceholder
    {
        public string Text { get; set; }

        public override string ToString() => Text;
    }

    public enum TextInputFlowBehaviorType
    {
        Default
    }

    /// <summary>A search text box; setting SetFocusFlag moves the keyboard focus into it.</summary>
    public class Search : TextBox
    {
        private bool _setFocusFlag;

        public bool SetFocusFlag
        {
            get => _setFocusFlag;
            set
            {
                _setFocusFlag = value;
                if (value)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        Focus();
                        Keyboard.Focus(this);
                        _setFocusFlag = false;
                    }, DispatcherPriority.Input);
                }
            }
        }
    }

    /// <summary>A button that opens its context menu below itself when clicked.</summary>
    public class ContextMenuButton : Button
    {
        protected override void OnClick()
        {
            base.OnClick();
            if (ContextMenu != null)
            {
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenu.IsOpen = true;
            }
        }
    }
}

namespace NorveVia.UI.Framework.UiKit.Icons
{
    public enum UIKitIcon_16
    {
        None
    }
}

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
    /// State is kept up to date on every ButtonBase once the service is first used: Disabled,
    /// Pressed, Hover or Normal, in that order of precedence.
    /// </summary>
    public static class StateService
    {
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.RegisterAttached("State", typeof(VisualState), typeof(StateService), new PropertyMetadata(VisualState.Normal));

        static StateService()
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

        public static VisualState GetState(DependencyObject obj) => (VisualState)obj.GetValue(StateProperty);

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

namespace NorveVia.UI.Framework.UiKit.Controls.Properties
{
    using System.Windows.Controls;

    /// <summary>SvgBrush recolours every shape of an Image's vector (DrawingImage) source.</summary>
    public static class ImageProps
    {
        public static readonly DependencyProperty SvgBrushProperty =
            DependencyProperty.RegisterAttached("SvgBrush", typeof(Brush), typeof(ImageProps), new PropertyMetadata(null, OnSvgBrushChanged));

        public static Brush GetSvgBrush(DependencyObject obj) => (Brush)obj.GetValue(SvgBrushProperty);

        public static void SetSvgBrush(DependencyObject obj, Brush value) => obj.SetValue(SvgBrushProperty, value);

        private static void OnSvgBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Image { Source: DrawingImage drawingImage } image && e.NewValue is Brush brush)
            {
                var recoloured = drawingImage.Clone();
                Recolour(recoloured.Drawing, brush);
                image.Source = recoloured;
            }
        }

        private static void Recolour(Drawing drawing, Brush brush)
        {
            switch (drawing)
            {
                case GeometryDrawing geometryDrawing:
                    if (geometryDrawing.Brush != null)
                    {
                        geometryDrawing.Brush = brush;
                    }

                    if (geometryDrawing.Pen != null)
                    {
                        geometryDrawing.Pen.Brush = brush;
                    }

                    break;
                case DrawingGroup group:
                    foreach (var child in group.Children)
                    {
                        Recolour(child, brush);
                    }

                    break;
            }
        }
    }
}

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
