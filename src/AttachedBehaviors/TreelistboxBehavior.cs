/*
 * Declares four attached properties: three Style values for a scroll area and its vertical and
 * horizontal scroll bars, and one string. None of them has metadata, so each reads null until set,
 * and changing one triggers nothing here. Any effect comes from the styles or templates that read
 * them.
 */
using System.Windows;

namespace NorveVia.Pure.RestoreTool.Visuals.AttachedBehaviors
{
    public static class TreelistboxBehavior
    {
        public static readonly DependencyProperty TreelistboxScrollStyleProperty =
            DependencyProperty.RegisterAttached(
                "TreelistboxScrollStyle",
                typeof(Style),
                typeof(TreelistboxBehavior));

        /// <summary>
        /// The vertical and horizontal scroll bar styles are separate properties, so setting one
        /// leaves the other at null rather than sharing a value.
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarStyleProperty =
            DependencyProperty.RegisterAttached(
                "VerticalScrollBarStyle",
                typeof(Style),
                typeof(TreelistboxBehavior));

        public static readonly DependencyProperty HorizontalScrollBarStyleProperty =
            DependencyProperty.RegisterAttached(
                "HorizontalScrollBarStyle",
                typeof(Style),
                typeof(TreelistboxBehavior));

        /// <summary>
        /// Plain string with no validation: empty, null or repeated names on different elements are
        /// all accepted as they are, since nothing here compares or checks them.
        /// </summary>
        public static readonly DependencyProperty StorageNameProperty =
            DependencyProperty.RegisterAttached(
                "StorageName",
                typeof(string),
                typeof(TreelistboxBehavior));

        public static Style GetTreelistboxScrollStyle(DependencyObject obj)
        { return (Style)obj.GetValue(TreelistboxScrollStyleProperty); }
        public static void SetTreelistboxScrollStyle(DependencyObject obj, Style value)
        { obj.SetValue(TreelistboxScrollStyleProperty, value); }

        public static Style GetVerticalScrollBarStyle(DependencyObject obj)
        { return (Style)obj.GetValue(VerticalScrollBarStyleProperty); }
        public static void SetVerticalScrollBarStyle(DependencyObject obj, Style value)
        { obj.SetValue(VerticalScrollBarStyleProperty, value); }

        public static Style GetHorizontalScrollBarStyle(DependencyObject obj)
        { return (Style)obj.GetValue(HorizontalScrollBarStyleProperty); }
        public static void SetHorizontalScrollBarStyle(DependencyObject obj, Style value)
        { obj.SetValue(HorizontalScrollBarStyleProperty, value); }

        public static string GetStorageName(DependencyObject obj)
        { return (string)obj.GetValue(StorageNameProperty); }
        public static void SetStorageName(DependencyObject obj, string value)
        { obj.SetValue(StorageNameProperty, value); }
    }
}
