/*
 * Sizes the GridView columns of a ListView to the width of its scroll content presenter and keeps
 * them at or above a minimum. Setting IsEnabled waits for the first Loaded, then installs a drag
 * clamp and runs a sizing pass. The pass repeats when the viewport width, the column collection or
 * the parent TreeListBox's emptiness changes, and on every layout pass while the TreeListBox
 * header is collapsed. Star columns share the space left by the other columns, and content-sized
 * columns take the widest text cell measured in the item containers, refreshed as the item
 * generator reports changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Cells;
using NorveVia.UI.Core.Threading;
using NorveVia.UI.Framework.Extensions.Doubles;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Threading.Executing;
using NorveVia.UI.Framework.UiKit.Extensions;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.AttachedBehaviors
{
    public static class ColumnWidthBehavior
    {
        /// <summary>
        /// Lazily collects ListViewItems with a depth-first walk. It returns only the ListViewItem
        /// children of the first container met that directly holds any, and never descends into the
        /// items themselves. _needBreak is shared by the recursive iterators so an inner level can
        /// end the outer ones.
        /// </summary>
        private sealed class FastListViewItemFinder
        {
            private bool _needBreak = false;

            public System.Collections.Generic.IEnumerable<ListViewItem> Find(DependencyObject dependencyObject)
            {
                _needBreak = false;
                return FindImp<ListViewItem>(dependencyObject);
            }

            private System.Collections.Generic.IEnumerable<T> FindImp<T>(DependencyObject dependencyObject) where T : DependencyObject
            {
                bool found = false;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); ++i)
                {
                    if (_needBreak)
                        yield break;

                    var child = VisualTreeHelper.GetChild(dependencyObject, i);

                    if (child is T)
                    {
                        found = true;
                        yield return (T)child;
                    }

                    // Как только нашли T - вернётся на уровень выше.
                    // И далее на том же и вышерасположенных уровнях - только break - без дополнительных проверок на визуал

                    if (!found)
                    {
                        // Descends only while this level has yielded nothing. If a child searched
                        // here held a T, the flag set below stops this level at its next check.
                        foreach (T childOfChild in FindImp<T>(child))
                        {
                            yield return childOfChild;
                        }
                    }
                }

                // Set after the whole level is walked, so every T sibling at this level is yielded
                // before the enclosing levels stop.
                if (found)
                    _needBreak = true;
            }
        }

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ColumnWidthBehavior),
                new PropertyMetadata(false, OnEnabledChanged));

        /// <summary>
        /// Default of 25 pixels, read per column by both the drag clamp and the sizing pass.
        /// </summary>
        public static readonly DependencyProperty MinWidthProperty =
            DependencyProperty.RegisterAttached("MinWidth", typeof(uint), typeof(ColumnWidthBehavior),
                new PropertyMetadata((uint)25));

        public static readonly DependencyProperty AutoWidthSizeFromContentProperty =
            DependencyProperty.RegisterAttached("AutoWidthSizeFromContent", typeof(bool), typeof(ColumnWidthBehavior),
                new PropertyMetadata(false));

        /// <summary>
        /// Holds the requested GridLength, while GridViewColumn.Width receives the computed pixels.
        /// No default is registered, so an unset column reads as default(GridLength), which is Auto
        /// and keeps its current width.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.RegisterAttached("Width", typeof(GridLength), typeof(ColumnWidthBehavior));

        /// <summary>
        /// Set on a list view once its content-sized columns follow the item generator, so later
        /// recalculations do not subscribe again.
        /// </summary>
        private static readonly DependencyProperty IsFollowingGeneratorProperty =
            DependencyProperty.RegisterAttached("IsFollowingGenerator", typeof(bool), typeof(ColumnWidthBehavior));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        public static uint GetMinWidth(DependencyObject obj)
        {
            return (uint)obj.GetValue(MinWidthProperty);
        }

        public static void SetMinWidth(DependencyObject obj, uint value)
        {
            obj.SetValue(MinWidthProperty, value);
        }

        public static void SetAutoWidthSizeFromContent(DependencyObject element, bool value)
        {
            element.SetValue(AutoWidthSizeFromContentProperty, value);
        }

        public static bool GetAutoWidthSizeFromContent(DependencyObject element)
        {
            return (bool)(element.GetValue(AutoWidthSizeFromContentProperty));
        }

        public static GridLength GetWidth(GridViewColumn obj)
        {
            return (GridLength)obj.GetValue(WidthProperty);
        }

        public static void SetWidth(GridViewColumn obj, GridLength value)
        {
            obj.SetValue(WidthProperty, value);
        }

        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listView = d as ListView;
            if (null == listView) return;

            // Setup waits for Loaded because it needs the ScrollViewer, the presenter and the
            // parent TreeListBox from the visual tree. It runs on the first Loaded after the flag
            // is set, and not at all once the flag is cleared before that.
            listView.Loaded -= OnListViewLoaded;
            // Removing first leaves a single Loaded handler even if the flag is set to true again.
            if ((bool)e.NewValue)
            {
                listView.Loaded += OnListViewLoaded;
            }
        }

        private static void OnListViewLoaded(object s, RoutedEventArgs args)
        {
            var listView = (ListView)s;
            // The handlers added below stay for the life of the list view, so a later Loaded adds
            // no second set.
            listView.Loaded -= OnListViewLoaded;

            // The drag clamp is installed first, then the initial sizing pass and its change
            // subscriptions.
            InitColumnsMinWidth(listView);
            InitColumnsRelativeSize(listView);
        }

        private static void InitColumnsMinWidth(ListView listView)
        {
            // handledEventsToo is true so the drag still arrives if an element on the route has
            // marked it handled.
            listView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnDragDelta), true);
        }

        private static void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = e.OriginalSource as Thumb;
            if (thumb == null)
                return;

            // Only thumbs templated into a column header count. A scroll bar thumb, whose
            // templated parent is the scroll bar, is ignored.
            var header = thumb.TemplatedParent as GridViewColumnHeader;
            if (header == null)
                return;

            var column = header.Column;
            if (column == null)
                return;

            uint minWidth = GetMinWidth(column);
            // With MinWidth 25, dragging a column down to 10 puts it back at 25, while a width of
            // 30 is left alone.
            if (column.Width.LesserOrNearlyEqual(minWidth, double.Epsilon))
                column.Width = minWidth;
        }

        private static void InitColumnsRelativeSize(ListView listView)
        {
            SetColumnsRelativeSize(listView);

            var gridView = (GridView)listView.View;
            Guard.IsNotNull(gridView, "gridView must be not null.", "gridView");

            var scrollViewer = listView.FindVisualChild<ScrollViewer>();
            Guard.IsNotNull(scrollViewer, "scrollViewer must be not null.", "scrollViewer");

            var treeListBox = listView.FindVisualParent<TreeListBox>();
            Guard.IsNotNull(treeListBox, "treeListBox must be not null.", "treeListBox");

            // The handlers below reach the list view only through this weak reference and skip
            // their work once it has been collected.
            var weakListView = new WeakReference(listView);

            if (treeListBox.HeaderVisibility == Visibility.Collapsed)
            {
                listView.LayoutUpdated += (s, e) =>
                {
                    if (weakListView.IsAlive)
                    {
                        SetColumnsRelativeSize((ListView)weakListView.Target);
                    }
                };
            }
            treeListBox.IsEmptyChanged += (s, e) =>
            {
                if (weakListView.IsAlive && !(bool)e.NewValue)
                {
                    SetColumnsRelativeSize((ListView)weakListView.Target);
                }
            };
            gridView.Columns.CollectionChanged += (s, e) =>
            {
                if (weakListView.IsAlive)
                {
                    SetColumnsRelativeSize((ListView)weakListView.Target);
                }
            };
            scrollViewer.ScrollChanged += (s, e) =>
            {
                // The change is truncated to int, so a viewport change of under one pixel either
                // way, such as 0.6 or -0.9, triggers no pass.
                if (weakListView.IsAlive && (int)e.ViewportWidthChange != 0)
                {
                    SetColumnsRelativeSize((ListView)weakListView.Target);
                }
            };
        }

        static void SetColumnsRelativeSize(ListView listView)
        {
            var gridView = listView?.View as GridView;
            if (null == gridView) return;

            var scrollContentPresenter = listView.FindVisualChild<ScrollContentPresenter>();

            // Without columns, or before the presenter whose ActualWidth is the available space
            // exists, there is nothing to size.
            if (!gridView.Columns.Any() || scrollContentPresenter == null) return;

            #region Auto adjust from content
            if (gridView.Columns.Any((GetAutoWidthSizeFromContent)))
            {
                SetColumnAutoAdjustFromContent(listView, gridView);
            }
            #endregion
            #region divider
            const int divider = 2;
            var totalWidthMultiplier = GetTotalWidthMultiplier(gridView.Columns, scrollContentPresenter.ActualWidth);

            // Content-sized columns are left to the content pass; every other column gets a width
            // from its GridLength. Example: presenter width 500 and columns of 100 absolute, 1*
            // and 3* give a multiplier of (500-100)/4 = 100. The star columns then get 1*100-2 =
            // 98 and 3*100-2 = 298.
            var widthSizedColumns = gridView.Columns.Where((c) => !(GetAutoWidthSizeFromContent(c))).ToList();
            foreach (var column in widthSizedColumns)
            {
                uint minWidth = GetMinWidth(column);
                GridLength width = GetWidth(column);
                double calculatedWidth = 0;

                if (width.IsStar)
                {
                    calculatedWidth = width.Value * totalWidthMultiplier - divider;
                }

                if (width.IsAuto)
                {
                    calculatedWidth = column.Width;
                }

                if (width.IsAbsolute)
                {
                    calculatedWidth = width.Value;
                }

                // The result never drops below MinWidth. For example, a 0.1* column with
                // multiplier 100 computes 8 and becomes 25 with the default minimum.
                column.Width = (minWidth > calculatedWidth) ? minWidth : calculatedWidth;
            }
            #endregion
        }

        /// <summary>
        /// The first call marks the list view and subscribes to its ItemContainerGenerator. A
        /// StatusChanged that reaches ContainersGenerated goes through a 50 ms UiEventThrottle, and
        /// ItemsChanged hands a pass to Executers.InUiAsync directly. The itemsPresenter and
        /// gridView found on that first call stay captured by the handlers.
        /// </summary>
        private static void SetColumnAutoAdjustFromContent(ListView listView, GridView gridView)
        {
            var itemsPresenter = listView.FindVisualChild<ItemsPresenter>();
            var generator = listView.ItemContainerGenerator;

            // Every recalculation queues a width pass; only the first one subscribes.
            if ((bool)listView.GetValue(IsFollowingGeneratorProperty))
            {
                Executers.InUiAsync(() => ApplyColWidth(itemsPresenter, gridView));
                return;
            }
            listView.SetValue(IsFollowingGeneratorProperty, true);

            #region Set Width
            var throttle = new UiEventThrottle(() =>
            {
                Executers.InUiAsync(() => ApplyColWidth(itemsPresenter, gridView));
            }, TimeSpan.FromMilliseconds(50));

            EventHandler onStatusChanged = (_, _) =>
            {
                if (generator.Status == GeneratorStatus.ContainersGenerated)
                {
                    throttle.Update();
                }
            };
            ItemsChangedEventHandler onItemsChanged = (_, _) =>
            {
                Executers.InUiAsync(() => ApplyColWidth(itemsPresenter, gridView));
            };
            generator.StatusChanged += onStatusChanged;
            generator.ItemsChanged += onItemsChanged;

            // Declared as null first so the handler can remove itself from Unloaded inside its own
            // body.
            RoutedEventHandler unsubscribe = null;
            // On each Loaded it removes and then re-adds all three subscriptions, so a Loaded
            // without a preceding Unloaded still leaves one copy of each. This handler is itself
            // never removed.
            RoutedEventHandler resubscribe = (_, _) =>
            {
                // Re-subscribe
                generator.StatusChanged -= onStatusChanged;
                generator.ItemsChanged -= onItemsChanged;
                listView.Unloaded -= unsubscribe;

                generator.StatusChanged += onStatusChanged;
                generator.ItemsChanged += onItemsChanged;
                listView.Unloaded += unsubscribe;
            };
            unsubscribe = (_, _) =>
            {
                generator.StatusChanged -= onStatusChanged;
                generator.ItemsChanged -= onItemsChanged;
                listView.Unloaded -= unsubscribe;
            };

            listView.Unloaded += unsubscribe;
            listView.Loaded += resubscribe;
            Executers.InUiAsync(() => ApplyColWidth(itemsPresenter, gridView));
            #endregion
        }

        static void ApplyColWidth(ItemsPresenter itemsPresenter, GridView gridView)
        {
            // Only containers present in the visual tree are measured.
            var items = new FastListViewItemFinder().Find(itemsPresenter).ToArray();
            if (!items.Any()) return;

            // Each item contributes the right edge of its GridTextCell, taken relative to the
            // item, plus two vertical scroll bar widths; an item without a cell contributes 0.
            // Example: a cell at X = 40 that is 120 wide, with a scroll bar width of 17, gives 40
            // + 120 + 34 = 194.
            var maximumSize = items.Max((i) =>
            {
                var textCell = i.FindVisualChild<GridTextCell>();
                return textCell == null
                    ? 0
                    : (textCell.TranslatePoint(new Point(0, 0), i).X +
                       textCell.ActualWidth + 2 * SystemParameters.VerticalScrollBarWidth);
            });

            foreach (var column in gridView.Columns.Where((GetAutoWidthSizeFromContent)))
            {
                // Every content-sized column receives the same maximum. When that maximum is zero,
                // as when no item has a text cell, the current width is kept.
                column.Width = maximumSize.NearlyZero(double.Epsilon) ? column.Width : maximumSize;
            }
        }

        /// <summary>
        /// Returns whole pixels per star unit. It takes the presenter width, subtracts each
        /// non-star column (its Width property when that is absolute, otherwise its ActualWidth),
        /// and divides by the sum of the star values.
        /// </summary>
        static uint GetTotalWidthMultiplier(GridViewColumnCollection overallColumns, double overallWidth)
        {
            var starLenCols = overallColumns.Where((col) => (GetWidth(col).IsStar)).ToArray();

            var totalWidthMultiplier = overallWidth - overallColumns
                .Except(starLenCols)
                .Sum((column) => GetColumnWidthForSum(column));

            #region SumColSizesCalc

            double GetColumnWidthForSum(GridViewColumn column)
            {
                var propWidth = GetWidth(column);
                if (propWidth.IsAbsolute)
                {
                    return propWidth.Value;
                }

                return column.ActualWidth;
            }

            #endregion

            // Each star value is truncated to uint before it is summed, so 1.5* counts as 1 here
            // though its full value is used when multiplying.
            var multiplierDenominator = starLenCols.Aggregate<GridViewColumn, uint>(0,
                (current, column) => current + (uint)(GetWidth(column)).Value);

            // Columns wider than the space give a multiplier of 0, and a zero star total divides
            // by 1 instead.
            totalWidthMultiplier = totalWidthMultiplier < 0 ? 0 : totalWidthMultiplier;
            multiplierDenominator = multiplierDenominator < 1 ? 1 : multiplierDenominator;

            // Integer division truncates: 401 pixels over 4 stars gives 100.
            return ((uint)totalWidthMultiplier / multiplierDenominator);
        }
    }
}
