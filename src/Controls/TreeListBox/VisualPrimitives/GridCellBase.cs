/*
 * Base cell control that wraps any content other than a cell in a GridTextCell, so plain values
 * are shown as text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Cells;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.VisualPrimitives
{
    public class GridCellBase : ContentControl
    {
        static GridCellBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridCellBase), new FrameworkPropertyMetadata(typeof(GridCellBase)));
        }
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (!(newContent is GridCellBase) && !(newContent is GridTextCell) && newContent != null)
            {
                var gridTextCell = new GridTextCell();
                // If Content is bound, the same binding is put on the text cell's Text, so the
                // text keeps following the source; otherwise the value's ToString is shown once.
                var bindingExpressionBase = BindingOperations.GetBindingExpressionBase(this, ContentProperty);
                if (bindingExpressionBase != null)
                {
                    gridTextCell.SetBinding(TextBlock.TextProperty, bindingExpressionBase.ParentBindingBase);
                }
                else
                {
                    gridTextCell.Text = newContent.ToString();
                }

                // Setting Content runs this method again, but a GridTextCell fails the check
                // above, so the wrapping happens once.
                Content = gridTextCell;
            }
        }
    }
}
