/*
 * Custom window chrome that works with whichever Window hosts it. The constructor binds the system
 * minimize, maximize, restore and close commands, and each handler looks up the host window only
 * when its command runs. Applying the template attaches drag and double-click-maximize behaviors
 * to the header part. The attached ShowHelpButton value, when set on an element inside a window,
 * is copied onto that window.
 */
using NorveVia.UI.Framework.UiKit.Controls.Behaviors;
using NorveVia.UI.Framework.UiKit.Extensions;
using NorveVia.UI.Framework.UiKit.Interactivity.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.WindowFrame;

/// <summary>
/// Custom window chrome whose header drags the window and toggles maximize on double-click; it
/// answers the minimize, maximize, restore and close commands of its header's buttons for its window.
/// </summary>
public class WindowFrame : ContentControl
{
    public WindowFrame()
    {
        // The bindings sit on this control, so they catch these routed commands when they bubble
        // up from inside its subtree, such as from the header's buttons.
        AddWindowCommand(SystemCommands.MinimizeWindowCommand, SystemCommands.MinimizeWindow);
        AddWindowCommand(SystemCommands.MaximizeWindowCommand, SystemCommands.MaximizeWindow);
        AddWindowCommand(SystemCommands.RestoreWindowCommand, SystemCommands.RestoreWindow);
        AddWindowCommand(SystemCommands.CloseWindowCommand, SystemCommands.CloseWindow);
    }

    public static readonly DependencyProperty ResizeModeProperty
        = DependencyProperty.Register(nameof(ResizeMode), typeof(ResizeMode), typeof(WindowFrame));

    public static readonly DependencyProperty ShowHelpButtonProperty
        = DependencyProperty.RegisterAttached("ShowHelpButton", typeof(bool), typeof(WindowFrame), new PropertyMetadata(OnShowHelpButtonChanged));

    public static readonly DependencyProperty WindowStateProperty
        = DependencyProperty.Register(nameof(WindowState), typeof(WindowState), typeof(WindowFrame));

    public ResizeMode ResizeMode
    {
        get => (ResizeMode)GetValue(ResizeModeProperty);
        set => SetValue(ResizeModeProperty, value);
    }

    public static bool GetShowHelpButton(DependencyObject obj)
    {
        return (bool)obj.GetValue(ShowHelpButtonProperty);
    }

    public static void SetShowHelpButton(DependencyObject obj, bool value)
    {
        obj.SetValue(ShowHelpButtonProperty, value);
    }

    private static void OnShowHelpButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // A value set on the window itself stops here. This also ends the recursion that the
        // forwarding below would otherwise cause.
        if (d is Window)
        {
            return;
        }

        // An element that is not yet in a window's tree gets no forwarding, and this code does not
        // replay the change later.
        Window hostWindow = Window.GetWindow(d);
        if (hostWindow is not null)
        {
            SetShowHelpButton(hostWindow, (bool)e.NewValue);
        }
    }

    public WindowState WindowState
    {
        get => (WindowState)GetValue(WindowStateProperty);
        set => SetValue(WindowStateProperty, value);
    }

    private void AddWindowCommand(RoutedCommand command, Action<Window> action)
    {
        // Window.GetWindow is called when the command fires, not when it is bound, so the frame
        // can be created before it is placed in a window.
        CommandBindings.Add(new CommandBinding(command, (_, _) => action(Window.GetWindow(this))));
    }

    public override void OnApplyTemplate()
    {
        // A template without a PART_Header UIElement gets no drag or double-click behavior.
        if (GetTemplateChild("PART_Header") is UIElement header)
        {
            Interaction.GetBehaviors(header).Add(new WindowDragBehavior());
            Interaction.GetBehaviors(header).Add(new WindowMaximizeOnDoubleClickBehavior());
        }
    }
}
