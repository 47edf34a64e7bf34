/*
 * Attached properties that let a TreeListBox and its GridView columns carry sort settings: a
 * per-column property name or descriptor, an initial direction, and a nullable current direction
 * on each column header. Turning IsEnabled on for a TreeListBox subscribes one static handler to
 * the control's SortPropertiesChangedEvent, and turning it off removes it. That handler only
 * forwards each raised event to the TreeListBox's OnSortPropertiesChangedCore. The remaining
 * properties are plain storage, read and written through the typed accessors.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.AttachedBehaviors
{
    public static class ColumnSortBehavior
    {
        /// <summary>
        /// Defaults to false. Only a change between false and true on a TreeListBox adds or removes
        /// the handler; on any other element type the value has no effect.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ColumnSortBehavior),
                new UIPropertyMetadata(false, OnEnabledChanged));

        /// <summary>
        /// Null by default, so a header carries no direction until one is set. The nullable type
        /// lets it be cleared back to that state.
        /// </summary>
        public static readonly DependencyProperty HeaderSortDirectionProperty =
            DependencyProperty.RegisterAttached("HeaderSortDirection", typeof(ListSortDirection?), typeof(ColumnSortBehavior),
                new PropertyMetadata(null));

        /// <summary>
        /// Ascending unless a column sets it.
        /// </summary>
        public static readonly DependencyProperty InitialSortDirectionProperty =
            DependencyProperty.RegisterAttached("InitialSortDirection", typeof(ListSortDirection), typeof(ColumnSortBehavior),
                new PropertyMetadata(ListSortDirection.Ascending));

        public static readonly DependencyProperty SortPropertyNameProperty =
            DependencyProperty.RegisterAttached("SortPropertyName", typeof(string), typeof(ColumnSortBehavior));

        public static readonly DependencyProperty SortPropertyDescriptorProperty =
            DependencyProperty.RegisterAttached("SortPropertyDescriptor", typeof(object), typeof(ColumnSortBehavior));

        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var treeListBox = d as TreeListBox;
            if (treeListBox == null || e.OldValue == null)
                return;

            var oldValue = (bool)e.OldValue;
            var newValue = (bool)e.NewValue;

            if (oldValue && !newValue)
            {
                // A newly built delegate still removes the earlier one, because delegates to the
                // same static method compare equal.
                treeListBox.RemoveHandler(TreeListBox.SortPropertiesChangedEvent, new RoutedEventHandler(OnSortPropertiesChanged));
            }

            if (!oldValue && newValue)
            {
                treeListBox.AddHandler(TreeListBox.SortPropertiesChangedEvent, new RoutedEventHandler(OnSortPropertiesChanged));
            }
        }

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        public static void SetHeaderSortDirection(GridViewColumnHeader element, ListSortDirection? value)
        {
            element.SetValue(HeaderSortDirectionProperty, value);
        }

        public static ListSortDirection? GetHeaderSortDirection(GridViewColumnHeader element)
        {
            return (ListSortDirection?)element.GetValue(HeaderSortDirectionProperty);
        }

        public static void SetInitialSortDirection(GridViewColumn element, ListSortDirection value)
        {
            element.SetValue(InitialSortDirectionProperty, value);
        }

        public static ListSortDirection GetInitialSortDirection(GridViewColumn element)
        {
            return (ListSortDirection)element.GetValue(InitialSortDirectionProperty);
        }

        public static void SetSortPropertyName(GridViewColumn element, string value)
        {
            element.SetValue(SortPropertyNameProperty, value);
        }

        public static string GetSortPropertyName(GridViewColumn element)
        {
            return (string)element.GetValue(SortPropertyNameProperty);
        }

        public static void SetSortPropertyDescriptor(GridViewColumn element, object value)
        {
            element.SetValue(SortPropertyDescriptorProperty, value);
        }

        public static object GetSortPropertyDescriptor(GridViewColumn element)
        {
            return element.GetValue(SortPropertyDescriptorProperty);
        }

        /// <summary>
        /// A routed-event handler receives as sender the element it was attached to. Here that is
        /// always the TreeListBox passed to AddHandler above, so the cast holds.
        /// </summary>
        private static void OnSortPropertiesChanged(object sender, RoutedEventArgs e)
        {
            ((TreeListBox)sender).OnSortPropertiesChangedCore();
        }
    }
}
