/*
 * Caption button whose WindowState mirrors the host window's WindowState through a binding set up
 * once the button is loaded, giving styles a value to react to. Type is stored as a dependency
 * property and is not read in this file.
 */
using NorveVia.UI.Framework.UiKit.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.WindowFrame;

public class WindowFrameButton : Button
{
    public static readonly DependencyProperty TypeProperty
        = DependencyProperty.Register(nameof(Type), typeof(WindowFrameButtonType), typeof(WindowFrameButton));

    public static readonly DependencyProperty WindowStateProperty
        = DependencyProperty.Register(nameof(WindowState), typeof(WindowState), typeof(WindowFrameButton));

    public WindowFrameButton()
    {
        this.WhenLoaded(() =>
        {
            // This waits for the load because Window.GetWindow only finds a window once the button
            // sits in that window's tree. The binding uses this property's default mode, so values
            // flow one way, from the window.
            BindingOperations.SetBinding(this, WindowStateProperty, new Binding
            {
                Source = Window.GetWindow(this),
                Path = new(nameof(WindowState)),
            });
        });
    }

    public WindowFrameButtonType Type
    {
        get => (WindowFrameButtonType)GetValue(TypeProperty);
        set => SetValue(TypeProperty, value);
    }

    public WindowState WindowState
    {
        get => (WindowState)GetValue(WindowStateProperty);
        set => SetValue(WindowStateProperty, value);
    }
}
