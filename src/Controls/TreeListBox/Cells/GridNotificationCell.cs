/*
 * A grid cell that exposes one dependency property, AttentionType, and uses a default style keyed
 * by GridNotificationCell.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Cells;

using System.Windows;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.VisualPrimitives;
using NorveVia.Pure.RestoreTool.Visuals.Enums;

public class GridNotificationCell : GridCellBase
{
    public static readonly DependencyProperty AttentionTypeProperty;
    
    static GridNotificationCell()
    {
        // Registered without metadata, so the property reads as the enum's zero value until set.
        AttentionTypeProperty = DependencyProperty.Register("AttentionType",
                                                            typeof(AttentionType),
                                                            typeof(GridNotificationCell));
        
        DefaultStyleKeyProperty.OverrideMetadata(typeof(GridNotificationCell),
                                                 new FrameworkPropertyMetadata(typeof(GridNotificationCell)));
    }
    
    public AttentionType AttentionType
    {
        get => (AttentionType)GetValue(AttentionTypeProperty);
        set => SetValue(AttentionTypeProperty, value);
    }
}
