/*
 * Control with no logic of its own; it only registers its own type as the key for its default
 * style.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.VisualPrimitives
{
    public class RowExpander : Control
    {
        static RowExpander()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RowExpander), new FrameworkPropertyMetadata(typeof(RowExpander)));
        }
    }
}
