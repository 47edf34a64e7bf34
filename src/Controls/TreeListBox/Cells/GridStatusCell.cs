/*
 * A plain Control, not a GridCellBase, that carries a description, a tooltip text and a checked
 * flag as dependency properties. It gets its look from a default style keyed by GridStatusCell.
 * The class holds no logic; it only registers the properties and wraps them.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Cells;

using System.Windows;
using System.Windows.Controls;

public class GridStatusCell : Control
{
    public static readonly DependencyProperty DescriptionProperty;
    public static readonly DependencyProperty ToolTipTextProperty;
    public static readonly DependencyProperty IsCheckedProperty;
    
    static GridStatusCell()
    {        
        // Registered without metadata, so Description reads null until set.
        DescriptionProperty = DependencyProperty.Register(
            nameof(Description),
            typeof(string),
            typeof(GridStatusCell)
        );
        
        // ToolTipText is a separate string property; setting it does not change the control's own
        // ToolTip.
        ToolTipTextProperty = DependencyProperty.Register("ToolTipText",
                                                          typeof(string),
                                                          typeof(GridStatusCell));
        
        // IsChecked starts true. A binding to it without an explicit mode becomes two-way, so
        // changes made through the control flow back to the source.
        IsCheckedProperty = DependencyProperty.Register("IsChecked",
                                                         typeof(bool),
                                                         typeof(GridStatusCell),
                                                         new FrameworkPropertyMetadata(
                                                             true,
                                                             FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        DefaultStyleKeyProperty.OverrideMetadata(typeof(GridStatusCell),
                                                 new FrameworkPropertyMetadata(typeof(GridStatusCell)));
    }
    
    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }
    
    public string ToolTipText
    {
        get => (string)GetValue(ToolTipTextProperty);
        set => SetValue(ToolTipTextProperty, value);
    }
    
    public bool IsChecked
    {
        get => (bool)GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }
}
