/*
 * Attached behavior that makes Ctrl+C on a TreeListBox copy the selected rows to the clipboard as
 * semicolon-separated CSV text. Setting Enable adds a Ctrl+C input binding, or removes one, once
 * the tree is loaded. When the command runs, it finds the inner ListView, takes its selected
 * ListViewItem containers and turns each into a list of strings from the visible check boxes, text
 * blocks and text boxes in the row. The rows are passed to the CSV writer, and any result that is
 * not blank is put on the clipboard as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorveVia.UI.Core.Csv;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Mvvm;
using NorveVia.UI.Framework.UiKit.Extensions;
using NorveVia.UI.Core;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.VisualPrimitives;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.AttachedBehaviors
{
    /// <summary>
    /// Enables/disables support for copying rows of <see cref="TreeListBox"/> to the clipboard
    /// </summary>
    public class RowCopyToClipboardBehavior
    {
        /// <summary>
        /// Defaults to false; WPF calls the callback only when the value actually changes, so
        /// setting true twice does not add a second binding.
        /// </summary>
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(RowCopyToClipboardBehavior), new PropertyMetadata(false, OnEnableChanged));

        private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Guard.ArgumentIsNotNull(d, null, nameof(d));
            Guard.ArgumentIsInstanceOfType<TreeListBox>(d, "d is TreeListBox", nameof(d));

            var tree = (TreeListBox)d;
            // Reads e.NewValue whenever it runs, so a deferred call still applies the value from
            // this particular change.
            Action<TreeListBox> enableDisableAction = (TreeListBox treeListBox) =>
            {
                if ((bool)e.NewValue)
                {
                    EnableBehavior(treeListBox);
                }
                else
                {
                    DisableBehavior(treeListBox);
                }
            };

            // Row containers exist only once the tree is loaded, so the change is applied now or
            // deferred to the next Loaded event, once.
            if (tree.IsLoaded)
            {
                enableDisableAction(tree);
            }
            else
            {
                // Declared before it is assigned so the handler can refer to itself and
                // unsubscribe after its first run.
                RoutedEventHandler onLoaded = null;
                onLoaded = (s, __) =>
                {
                    tree.Loaded -= onLoaded;
                    enableDisableAction((TreeListBox)s);
                };
                tree.Loaded += onLoaded;
            }
        }

        public static void SetEnable(UIElement element, bool value)
        {
            element.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(UIElement element)
        {
            return (bool)element.GetValue(EnableProperty);
        }

        private static void EnableBehavior(TreeListBox tree)
        {
            // The command reaches the tree only through a WeakReference, and copying is skipped
            // once that tree is no longer alive.
            var weakTree = new WeakReference(tree);
            var copyCommand = new DelegateCommand(() =>
            {
                if (weakTree.IsAlive)
                {
                    CopySelectedToClipboard((TreeListBox)weakTree.Target);
                }
            });

            tree.InputBindings.Add(new InputBinding(copyCommand,
                                                    new KeyGesture(Key.C,
                                                    ModifierKeys.Control)));
        }

        private static void DisableBehavior(TreeListBox tree)
        {
            // Matches the first Ctrl+C key binding on the tree, whether or not this behavior added
            // it, and removes only that one.
            var copyInputBinding = tree.InputBindings.Cast<InputBinding>().FirstOrDefault(x =>
            {
                var keyGesture = x.Gesture as KeyGesture;
                return keyGesture != null && keyGesture.Key == Key.C && keyGesture.Modifiers == ModifierKeys.Control;
            });

            if (copyInputBinding != null)
            {
                tree.InputBindings.Remove(copyInputBinding);
            }
        }

        private static void CopySelectedToClipboard(TreeListBox tree)
        {
            // Nothing to copy when there is neither a single selected item nor a non-empty list of
            // selected items.
            if (tree.SelectedItem is null && (tree.SelectedItems is null || tree.SelectedItems.Count == 0))
            {
                return;
            }

            var treeListView = tree.FindVisualChild<ListView>();
            if (treeListView is null)
            {
                return;
            }

            // Selection is read from generated ListViewItem containers, not from the data items,
            // so a selected row without a container is left out.
            var selectedVisualItems = treeListView.FindVisualChildren<ListViewItem>().Where(item => item.IsSelected).ToArray();
            if (selectedVisualItems.Length == 0)
            {
                return;
            }

            // One string list per row, in visual-tree order; a row whose presenter is missing
            // yields an empty list.
            var preparedData = new List<List<string>>(selectedVisualItems.Select(ExtractRowData));
            var writer = new CsvWriter<List<string>>(';');
            // Each row is already a list of cell strings, so the selector returns it unchanged.
            var csvResult = writer.CreateString(preparedData, row => row);

            if (string.IsNullOrWhiteSpace(csvResult))
            {
                return;
            }

            Clipboard.SetText(csvResult);
        }

        private static List<string> ExtractRowData(ListViewItem selectedVisualItem)
        {
            // The chain falls back to a new empty list through UnwrapOrCreate when no row
            // presenter is found.
            return Option.FromReference(selectedVisualItem)
                         .Lift(x => x.FindVisualChild<TreeListBoxRowPresenter>())
                         .Lift(x => x.FindVisualChildren<ContentPresenter>())
                         .Lift(x => new List<string>(x.SelectMany(ExtractText)))
                         .UnwrapOrCreate(() => new List<string>());
        }

        /// <summary>
        /// Cells are grouped by kind, not by position: within one presenter, all visible check
        /// boxes come first, then text blocks, then text boxes. For example, a text block "A"
        /// placed before a checked box yields True, A.
        /// </summary>
        private static string[] ExtractText(ContentPresenter presenter)
        {
            var checkboxes = presenter.FindVisualChildren<CheckBox>().Where(x => x.IsVisible);
            var textBlocks = presenter.FindVisualChildren<TextBlock>().Where(x => x.IsVisible);
            var textBoxes = presenter.FindVisualChildren<TextBox>().Where(x => x.IsVisible);
            return checkboxes.Select(c => NullableToString(c.IsChecked)).Concat(textBlocks.Select(t => t.GetTextOrInlineContent(false))).Concat(textBoxes.Select(t => t.Text)).ToArray();
        }

        /// <summary>
        /// Handles three-state check boxes: checked gives True, unchecked gives False, and
        /// indeterminate (null) gives None.
        /// </summary>
        private static string NullableToString<T>(T? value) where T : struct
        {
            return value.HasValue ? value.ToString() : "None";
        }
    }
}
