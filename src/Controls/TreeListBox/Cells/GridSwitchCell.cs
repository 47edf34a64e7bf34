/*
 * A grid cell with a nullable checked state and a Text object, both two-way by default, using a
 * default style keyed by GridSwitchCell.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Cells;

using System.Windows;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.VisualPrimitives;

public class GridSwitchCell : GridCellBase
{
    public static readonly DependencyProperty IsCheckedProperty;
    public static readonly DependencyProperty TextProperty;
    
    static GridSwitchCell()
    {
        // Typed bool? so a third, null state can be held. The default false is accepted because a
        // boxed bool is a valid bool? value.
        IsCheckedProperty = DependencyProperty.Register("IsChecked",
                                                        typeof(bool?),
                                                        typeof(GridSwitchCell),
                                                        new FrameworkPropertyMetadata(
                                                            false,
                                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        // Typed object, so it can hold any content. Its default is the boolean false, not null or
        // an empty string.
        TextProperty = DependencyProperty.Register("Text",
                                                   typeof(object),
                                                   typeof(GridSwitchCell),
                                                   new FrameworkPropertyMetadata(
                                                       false,
                                                       FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        DefaultStyleKeyProperty.OverrideMetadata(typeof(GridSwitchCell),
                                                 new FrameworkPropertyMetadata(typeof(GridSwitchCell)));
    }
    
    public bool? IsChecked
    {
        get => (bool?)GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }
    
    public object Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}
