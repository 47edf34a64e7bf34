/*
 * Defines an attached boolean, IsColumnVisible, that any dependency object can carry. It defaults
 * to true, so an element where it was never set reads as visible.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.AttachedBehaviors;

using System.Windows;

public static class ColumnBehavior
{   
    public static void SetIsColumnVisible(DependencyObject element, bool value)
    {
        element.SetValue(IsColumnVisibleProperty, value);
    }

    public static bool GetIsColumnVisible(DependencyObject element)
    {
        return (bool)element.GetValue(IsColumnVisibleProperty);
    }

    /// <summary>
    /// The getter's unboxing cast relies on the stored value being a bool, which the registered
    /// type ensures.
    /// </summary>
    public static readonly DependencyProperty IsColumnVisibleProperty =
        DependencyProperty.RegisterAttached("IsColumnVisible",
                                            typeof(bool),
                                            typeof(ColumnBehavior), 
                                            new PropertyMetadata(true));
}
