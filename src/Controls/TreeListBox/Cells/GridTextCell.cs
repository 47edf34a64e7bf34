/*
 * A TextBlock cell that runs a ClickCommand on left-button release and shows its own text as a
 * tooltip only when that text is trimmed. On load it checks whether the tooltip was set from
 * outside: a non-empty one is kept as custom, otherwise an empty string is set. When the tooltip
 * opens, an automatic tooltip gets the text if it is trimmed and is suppressed otherwise.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Cells;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorveVia.UI.Framework.UiKit.Extensions;

public class GridTextCell : TextBlock
{
    public static readonly DependencyProperty ClickCommandProperty;
    
    private bool _isCustomToolTip = false;
    
    static GridTextCell()
    {
        ClickCommandProperty = DependencyProperty.Register("ClickCommand",
                                                           typeof(ICommand),
                                                           typeof(GridTextCell));
        
        DefaultStyleKeyProperty.OverrideMetadata(typeof(GridTextCell),
                                                 new FrameworkPropertyMetadata(typeof(GridTextCell)));
    }
    
    public GridTextCell()
    {
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }
    
    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs) 
    {
        if (ToolTip != null && !string.IsNullOrEmpty(ToolTip.ToString()))
        {
            _isCustomToolTip = true;
        }
        else
        {
            // An empty string, not null, is needed because WPF raises ToolTipOpening only when
            // ToolTip is non-null.
            ToolTip = string.Empty;
        }
    }
    
    /// <summary>
    /// Clearing an automatic tooltip on unload makes the next load treat it as automatic again; a
    /// custom tooltip is kept for the next load.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
    {
        if (!_isCustomToolTip)
            ToolTip = null;
    }

    protected override void OnToolTipOpening(ToolTipEventArgs e)
    {
        base.OnToolTipOpening(e);

        if (_isCustomToolTip)
            return;
        
        if (this.IsTextTrimmed())
        {
            ToolTip = this.GetTextOrInlineContent(false);
        }
        else
        {
            // Handling the event stops the empty tooltip from showing when all the text fits.
            e.Handled = true;
        }
    }

    public ICommand ClickCommand {
        get => (ICommand)GetValue(ClickCommandProperty);
        set => SetValue(ClickCommandProperty, value); 
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        var clickCommand = ClickCommand;
        // The command receives e.Source as its parameter. When the command is null or CanExecute
        // returns false, the event goes on to the base handler unhandled.
        if (clickCommand?.CanExecute(e.Source) != true)
        {
            base.OnMouseLeftButtonUp(e);
            return;
        }

        e.Handled = true;
        clickCommand.Execute(e.Source);
    }
}
