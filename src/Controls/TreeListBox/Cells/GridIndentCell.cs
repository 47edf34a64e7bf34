/*
 * Adds no members to GridCellBase. Its static constructor only makes the cell use a default style
 * keyed by GridIndentCell instead of by its base.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Cells;

using System.Windows;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.VisualPrimitives;

public class GridIndentCell : GridCellBase
{
    static GridIndentCell()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(GridIndentCell),
                                                 new FrameworkPropertyMetadata(typeof(GridIndentCell)));
    }
}
