/*
 * Implements autocomplete input as a Selector whose template must supply a TextBox and a ListBox.
 * OnApplyTemplate finds both parts and wires the events that drive the control. It opens the
 * drop-down when items arrive while the box has focus, and moves the list selection with Up and
 * Down. It copies the chosen entry's text into the box on Enter or on a left click on a list item.
 * The drop-down closes on Escape, on focus loss, and when the host window moves or is deactivated;
 * OnLoaded and OnUnloaded add and remove the window handlers as a pair.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.UiKit.Controls;
using NorveVia.UI.Framework.UiKit.Extensions;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.AutoCompleteTextBox
{
    /// <summary>
    /// Declares the parts the template must provide. OnApplyTemplate looks them up by these same
    /// names.
    /// </summary>
    [TemplatePart(Name = PART_TextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_ListBox, Type = typeof(ListBox))]
    public sealed class AutoCompleteTextBox : Selector
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text),
                                        typeof(string),
                                        typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register(nameof(IsDropDownOpen),
                                        typeof(bool),
                                        typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty FocusOnLoadProperty =
            DependencyProperty.Register(nameof(FocusOnLoad),
                                        typeof(bool),
                                        typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty PopupCanResizeProperty =
            DependencyProperty.Register(nameof(PopupCanResize),
                                        typeof(bool),
                                        typeof(AutoCompleteTextBox));

        /// <summary>
        /// Nullable to match the bool? type of the WPF IsSynchronizedWithCurrentItem property. It
        /// defaults to null, not false.
        /// </summary>
        public static readonly DependencyProperty ListBoxIsSynchronizedWithCurrentItemProperty =
            DependencyProperty.Register(nameof(ListBoxIsSynchronizedWithCurrentItem),
                                        typeof(bool?),
                                        typeof(AutoCompleteTextBox),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty PlaceholderProperty =
            DependencyProperty.Register(nameof(Placeholder),
                                        typeof(TextInputLocPlaceholder),
                                        typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty FlowBehaviorProperty =
            DependencyProperty.Register(nameof(FlowBehavior),
                                        typeof(TextInputFlowBehaviorType),
                                        typeof(AutoCompleteTextBox));

        public AutoCompleteTextBox()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool IsDropDownOpen
        {
            get => (bool)GetValue(IsDropDownOpenProperty);
            set => SetValue(IsDropDownOpenProperty, value);
        }

        public bool FocusOnLoad
        {
            get => (bool)GetValue(FocusOnLoadProperty);
            set => SetValue(FocusOnLoadProperty, value);
        }

        public bool PopupCanResize
        {
            get => (bool)GetValue(PopupCanResizeProperty);
            set => SetValue(PopupCanResizeProperty, value);
        }

        public bool? ListBoxIsSynchronizedWithCurrentItem
        {
            get => (bool?)GetValue(ListBoxIsSynchronizedWithCurrentItemProperty);
            set => SetValue(ListBoxIsSynchronizedWithCurrentItemProperty, value);
        }

        public TextInputLocPlaceholder Placeholder
        {
            get => (TextInputLocPlaceholder)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public TextInputFlowBehaviorType FlowBehavior
        {
            get => (TextInputFlowBehaviorType)GetValue(FlowBehaviorProperty);
            set => SetValue(FlowBehaviorProperty, value);
        }

        /// <summary>
        /// _textBox and _listBox stay null until this method runs, and the key, mouse and selection
        /// code uses them without checks. The guards check that the template supplied both parts
        /// before the handlers are attached.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _textBox = GetTemplateChild(PART_TextBox) as TextBox;
            _listBox = GetTemplateChild(PART_ListBox) as ListBox;

            Guard.IsNotNull(_textBox);
            Guard.IsNotNull(_listBox);

            // Keeps the entry chosen with Up or Down visible when the selection moves past the
            // visible area of the list.
            _listBox.SelectionChanged += (_, _) => BringIntoViewSelectedItem();

            // Any loss of focus closes the list, including tabbing to another control.
            _textBox.LostFocus += (_, _) => IsDropDownOpen = false;
            // Preview events tunnel, so this control sees clicks and keys before the inner TextBox
            // and ListBox handle them.
            PreviewMouseDown += OnMouseDown;
            PreviewKeyDown += OnKeyDown;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            // Opens the list when items arrive and closes it when the list becomes empty, but only
            // while the text box has keyboard focus. Suggestions that change while focus is
            // elsewhere therefore do not pop up. Before the template is applied, _textBox is null
            // and the check is false.
            if (_textBox?.IsKeyboardFocusWithin == true)
            {
                IsDropDownOpen = Items.Count > 0;
            }
        }

        /// <summary>
        /// The popup does not follow its owner window, so the list is closed when the window moves
        /// or loses activation. The handlers are removed again on Unloaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _window = Window.GetWindow(this);
            if (_window != null)
            {
                _window.Deactivated += CloseDropDown;
                _window.LocationChanged += CloseDropDown;
            }
        }

        /// <summary>
        /// Detaches from the same window that OnLoaded stored, so the window's events no longer
        /// hold references to this control.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_window != null)
            {
                _window.Deactivated -= CloseDropDown;
                _window.LocationChanged -= CloseDropDown;
            }
        }

        private void CloseDropDown(object sender, EventArgs e) => IsDropDownOpen = false;

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Maps the clicked element to a ListBoxItem with FindVisualParent. When no item is
                // found, the click is left alone.
                var listBoxItemFromOriginalSource = (e.OriginalSource as FrameworkElement)?.FindVisualParent<ListBoxItem>();
                if (listBoxItemFromOriginalSource != null)
                {
                    // SetCurrentValue changes the text without replacing a binding on
                    // TextBox.Text, so the new text still reaches the bound source. Null Content
                    // gives null text, and the caret then goes to 0.
                    _textBox.SetCurrentValue(TextBox.TextProperty, listBoxItemFromOriginalSource.Content?.ToString());
                    _textBox.CaretIndex = _textBox.Text?.Length ?? 0;
                    IsDropDownOpen = false;
                    // Handling the preview event also stops the matching bubbling MouseDown, so
                    // the item does not go on to process the click.
                    e.Handled = true;
                }
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                SelectNext();
            }

            if (e.Key == Key.Up)
            {
                SelectPrev();
            }

            // Enter applies the selected entry even when the list is closed, but only an open list
            // consumes the key.
            if (e.Key == Key.Enter)
            {
                if (IsDropDownOpen)
                {
                    // don't move to next control
                    e.Handled = true;
                }

                SelectCurrent();
            }

            // Escape is consumed only when it actually closes the list. Otherwise it passes on to
            // other handlers.
            if (e.Key == Key.Escape && IsDropDownOpen)
            {
                IsDropDownOpen = false;
                e.Handled = true;
            }
        }

        private void SelectCurrent()
        {
            if (_listBox.SelectedItem != null)
            {
                _textBox.SetCurrentValue(TextBox.TextProperty, _listBox.SelectedItem.ToString());
                _textBox.CaretIndex = _textBox.Text.Length;
                IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Down from no selection goes to the first entry and then stops at the last one. With 3
        /// entries, index 2 stays 2.
        /// </summary>
        private void SelectNext()
        {
            if (_listBox.SelectedItem == null)
            {
                _listBox.SelectedIndex = 0;
            }
            else if (_listBox.SelectedIndex == _listBox.Items.Count - 1)
            {
                _listBox.SelectedIndex = _listBox.Items.Count - 1;
            }
            else
            {
                _listBox.SelectedIndex++;
            }
        }

        /// <summary>
        /// Up from no selection jumps to the last entry (index Count - 1) and then stops at index
        /// 0.
        /// </summary>
        private void SelectPrev()
        {
            if (_listBox.SelectedItem == null)
            {
                _listBox.SelectedIndex = _listBox.Items.Count - 1;
            }
            else if (_listBox.SelectedIndex == 0)
            {
                _listBox.SelectedIndex = 0;
            }
            else
            {
                _listBox.SelectedIndex--;
            }
        }

        private void BringIntoViewSelectedItem()
        {
            var index = _listBox.SelectedIndex;
            if (index < 0)
            {
                return;
            }

            // ContainerFromIndex returns null when the item has no generated container, as with
            // virtualized rows, and then nothing is scrolled.
            var listBoxItemFromIndex = _listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
            listBoxItemFromIndex?.BringIntoView();
        }

        private TextBox _textBox;
        private ListBox _listBox;
        /// <summary>
        /// Remembered so that OnUnloaded detaches from the window it attached to.
        /// </summary>
        private Window _window;

        private const string PART_TextBox = "PART_TextBox";
        private const string PART_ListBox = "PART_ListBox";
    }
}
