/*
 * Declares a grid cell with four dependency properties for an icon: an image source, a width and
 * height that default to 16 each, and an arbitrary ImageContent object that defaults to null. The
 * static constructor registers them and points the default style key at this type. The CLR
 * properties only wrap GetValue and SetValue.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Cells;

using System.Windows;
using System.Windows.Media;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.VisualPrimitives;

public class GridIconCell : GridCellBase
{
    public static readonly DependencyProperty ImageSourceProperty;
    public static readonly DependencyProperty ImageWidthProperty;
    public static readonly DependencyProperty ImageHeightProperty;
    public static readonly DependencyProperty ImageContentProperty;
    
    static GridIconCell()
    {
        // Registered without metadata, so ImageSource reads null until set.
        ImageSourceProperty = DependencyProperty.Register("ImageSource",
                                                          typeof(ImageSource),
                                                          typeof(GridIconCell));
        
        // The defaults are written 16.0 because a metadata default must match the property type.
        // An int literal such as 16 would make registration throw.
        ImageWidthProperty = DependencyProperty.Register("ImageWidth",
                                                         typeof(double),
                                                         typeof(GridIconCell),
                                                         new PropertyMetadata(16.0));

        ImageHeightProperty = DependencyProperty.Register("ImageHeight",
                                                          typeof(double),
                                                          typeof(GridIconCell),
                                                          new PropertyMetadata(16.0));
        
        ImageContentProperty = DependencyProperty.Register("ImageContent",
                                                           typeof(object),
                                                           typeof(GridIconCell),
                                                           new PropertyMetadata(null));
        
        // Without this override, the control would take the default style of its base class
        // instead of one keyed by GridIconCell.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(GridIconCell),
                                                 new FrameworkPropertyMetadata(typeof(GridIconCell)));
    }
    
    public ImageSource ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    public double ImageWidth
    {
        get => (double)GetValue(ImageWidthProperty);
        set => SetValue(ImageWidthProperty, value);
    }

    public double ImageHeight
    {
        get => (double)GetValue(ImageHeightProperty);
        set => SetValue(ImageHeightProperty, value);
    }

    public object ImageContent
    {
        get => GetValue(ImageContentProperty);
        set => SetValue(ImageContentProperty, value);
    }
}
