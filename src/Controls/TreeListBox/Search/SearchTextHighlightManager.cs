/*
 * Keeps search highlighting on the TextBlocks inside a TreeListBox's items control. After the
 * template is applied, it listens to the item container generator. Each finished generation pass
 * clears the cache and queues a visual-tree scan. The scan binds the behavior's Text to each
 * block's existing text binding, sets the current search string on the block, and caches it.
 * UpdateSearchText stores the new search string and queues an update that pushes it to every
 * cached block. All queued work runs on the UI thread at idle priority.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Cells;
using NorveVia.UI.Framework.Threading.Executing;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Search
{
    /// <summary>
    /// Controller dedicated to highlight search text in textblocks.
    /// </summary>
    public class SearchTextHighlightManager
    {
        /// <summary>
        /// ApplicationIdle runs queued work after higher-priority dispatcher work such as layout
        /// and rendering.
        /// </summary>
        private const DispatcherPriority UpdateDispatcherPriority = DispatcherPriority.ApplicationIdle;
        /// <summary>
        /// TextBlocks already wired to the behavior. It is refilled from scratch after each
        /// generation pass.
        /// </summary>
        private readonly IList<TextBlock> _textBlockCache;
        private readonly TreeListBox _treeListBox;
        /// <summary>
        /// The latest search string. Queued work reads it when it runs, not when it is queued, so
        /// several quick calls all apply the newest value.
        /// </summary>
        private string _searchText;
        /// <summary>
        /// With depth 2, FindVisualParent checks only the TextBlock itself and its direct visual
        /// parent.
        /// </summary>
        private const int MaxParentDepth = 2;

        public SearchTextHighlightManager(TreeListBox treeListBox)
        {
            _treeListBox = treeListBox;
            _textBlockCache = new List<TextBlock>();

             // Subscribing to the generator waits until the template is applied and ItemsControl
             // can be reached.
             _treeListBox.TemplateAppliedEvent += (s, e) => NotifyOnContainerGeneratorChanged();
        }

        public void UpdateSearchText(string searchText)
        {
            _searchText = searchText;
            Executers.InUiAsync(UpdateCachedTextblocksHighlight, UpdateDispatcherPriority);
        }

        private void NotifyOnContainerGeneratorChanged()
        {
            _treeListBox.ItemsControl.ItemContainerGenerator.StatusChanged += ItemContainerGeneratorOnStatusChanged;
        }

        private void ItemContainerGeneratorOnStatusChanged(object sender, System.EventArgs eventArgs)
        {
            // Other generator statuses are ignored; only a finished pass leads to a rescan.
            if (_treeListBox.ItemsControl.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) return;

            // Clearing drops blocks from containers that are gone. Until the queued scan runs,
            // search updates find no blocks, but the scan then applies the latest search string
            // itself.
            _textBlockCache.Clear();
                
            Executers.InUiAsync(() =>
            {
                var textBlocks = FindAllVisualChildren<TextBlock>(_treeListBox.ItemsControl);
                textBlocks.ForEach(tb => SetTextHighlighting(tb, _searchText));
            }, UpdateDispatcherPriority);
        }

        private void UpdateCachedTextblocksHighlight()
        {
            foreach (var textBlock in _textBlockCache)
            {
                SearchTextHighlightBehavior.SetHighlightText(textBlock, _searchText);
            }
        }

        private void SetTextHighlighting(TextBlock textBlock, string searchText)
        {
            // The behavior's Text is bound once per block. A block that already has that binding
            // only gets the new search string.
            if (!HasHighlightBinding(textBlock))
            {
                var binding = GetControlTextPropertyBinding(textBlock);
                // A block whose text comes from neither its own binding nor a nearby
                // GridTextCell's binding is left alone and not cached.
                if (binding == null)
                {
                    return;
                }

                // The behavior gets the same binding, so it sees every change of the source text.
                BindingOperations.SetBinding(textBlock, SearchTextHighlightBehavior.TextProperty, binding);
            }

            SearchTextHighlightBehavior.SetHighlightText(textBlock, searchText);

            // The list lookup keeps a block from being cached twice after repeated search updates.
            if (!_textBlockCache.Contains(textBlock))
            {
                _textBlockCache.Add(textBlock);
            }
        }

        private bool HasHighlightBinding(DependencyObject obj)
        {
            return BindingOperations.GetBinding(obj, SearchTextHighlightBehavior.TextProperty) != null;
        }

        private Binding GetControlTextPropertyBinding(TextBlock textBlock)
        {
            var binding = BindingOperations.GetBinding(textBlock, TextBlock.TextProperty);
            if (binding != null)
            {
                return binding;
            }

            var gridTextCell = FindVisualParent<GridTextCell>(textBlock, MaxParentDepth);
            if (gridTextCell != null)
            {
                // Reads the cell's binding on TextBlock.TextProperty, the same property that is
                // checked on the block.
                return BindingOperations.GetBinding(gridTextCell, TextBlock.TextProperty);
            }

            return null;

        }

        /// <summary>
        /// Find instanse of all childs of <typeparamref name="T"/> in the visual tree. Note that it's a recurcive method.
        /// </summary>
        private List<T> FindAllVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // Depth-first and pre-order: a match comes before its descendants, and siblings keep
            // their child order.
            var foundItems = new List<T>();

            // A null root yields an empty list, not an error.
            if (depObj == null)
            {
                return foundItems;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                if (child is T item)
                {
                    foundItems.Add(item);
                }

                var childItems = FindAllVisualChildren<T>(child);
                if (childItems != null && childItems.Any())
                {
                    foundItems.AddRange(childItems);
                }
            }

            return foundItems;
        }

        private T FindVisualParent<T>(DependencyObject dependencyObject, int depth) where T : class
        {
            // Because of the post-decrement, depth 2 checks the start object and then its parent,
            // and depth 0 checks nothing.
            while (dependencyObject != null && depth-- > 0)
            {
                var parent = dependencyObject as T;
                if (parent != null)
                {
                    return parent;
                }

                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
            return null;
        }
    }
}
