/*
 * Declares a content control for a larger icon cell, adding an image, a description, separate
 * styles for content and description, and a click command, all as dependency properties. Unlike
 * most of the other cells, it derives from ContentControl and so also carries Content. None of the
 * five properties has a default, so each reads null until set. The class has no behaviour of its
 * own: the static constructor registers the properties and selects a default style keyed by this
 * type.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Cells;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

public class GridIconLargeCell : ContentControl
{
    public static readonly DependencyProperty ImageSourceProperty;
    public static readonly DependencyProperty ContentStyleProperty;
    public static readonly DependencyProperty DescriptionProperty;
    public static readonly DependencyProperty DescriptionStyleProperty;
    public static readonly DependencyProperty ClickCommandProperty;
    
    static GridIconLargeCell()
    {
        ImageSourceProperty = DependencyProperty.Register("ImageSource",
                                                          typeof(ImageSource),
                                                          typeof(GridIconLargeCell));
        
        // ContentStyle and DescriptionStyle are only stored; the class never applies either style
        // itself.
        ContentStyleProperty = DependencyProperty.Register("ContentStyle",
                                                           typeof(Style),
                                                           typeof(GridIconLargeCell));
        
        DescriptionProperty = DependencyProperty.Register("Description",
                                                          typeof(string),
                                                          typeof(GridIconLargeCell));
        
        DescriptionStyleProperty = DependencyProperty.Register("DescriptionStyle",
                                                               typeof(Style),
                                                               typeof(GridIconLargeCell));

        // ClickCommand is only stored here. Unlike GridTextCell, this class never calls CanExecute
        // or Execute on it.
        ClickCommandProperty = DependencyProperty.Register("ClickCommand",
                                                           typeof(ICommand),
                                                           typeof(GridIconLargeCell));
        
        // Makes the control look up a default style keyed by GridIconLargeCell instead of the one
        // for ContentControl.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(GridIconLargeCell),
                                                 new FrameworkPropertyMetadata(typeof(GridIconLargeCell)));
    }
    
    public ImageSource ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    public Style ContentStyle
    {
        get => (Style)GetValue(ContentStyleProperty);
        set => SetValue(ContentStyleProperty, value);
    }

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }
    
    public Style DescriptionStyle
    {
        get => (Style)GetValue(DescriptionStyleProperty);
        set => SetValue(DescriptionStyleProperty, value);
    }

    public ICommand ClickCommand
    {
        get => (ICommand)GetValue(ClickCommandProperty);
        set => SetValue(ClickCommandProperty, value);
    }
}
