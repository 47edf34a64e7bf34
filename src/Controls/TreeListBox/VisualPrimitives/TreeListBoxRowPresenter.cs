/*
 * Row presenter that sets to zero the margin of any visual child whose margin equals
 * _incorrectCellMargin. It does this when the row loads, when Content changes, and, while loaded,
 * when the column collection changes.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using NorveVia.UI.Framework.Log.InterpolatedStringHandlers;
using NorveVia.UI.Framework.UiKit.Services;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.VisualPrimitives
{
    public class TreeListBoxRowPresenter : GridViewRowPresenter
    {
        private readonly PropertyChangeNotifier _contentPropertyChangeNotifier;
        private readonly Thickness _incorrectCellMargin = new Thickness(6, 0, 6, 0);
        private readonly Thickness _defaultCellMargin = new Thickness(0, 0, 0, 0);

        public TreeListBoxRowPresenter()
        {
            _contentPropertyChangeNotifier = new PropertyChangeNotifier(this, ContentProperty);
            _contentPropertyChangeNotifier.ValueChanged += (_, _, _) => ResetMargin();
            // Kept in a variable so that Unloaded removes the same delegate that Loaded added.
            NotifyCollectionChangedEventHandler onCollectionChanged = (o, e) => ResetMargin();
            Loaded += (_, _) =>
            {
                ResetMargin();
                Columns.CollectionChanged += onCollectionChanged;
            };
            Unloaded += (_, _) =>
            {
                Columns.CollectionChanged -= onCollectionChanged;
            };
        }

        private void ResetMargin()
        {
            // Templates are applied first so the cell children exist and carry their styled
            // margins before they are checked.
            ApplyTemplate();
            for (var i = 0; i < VisualChildrenCount; i++)
            {
                if (GetVisualChild(i) is FrameworkElement element && element.Margin == _incorrectCellMargin)
                {
                    element.ApplyTemplate();
                    element.Margin = _defaultCellMargin;
                }
            }
        }
    }
}
