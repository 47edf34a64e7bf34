/*
 * A header control whose template supplies a search box, a search button and a description text
 * block, which it looks up by part name when the template is applied. The button toggles
 * SearchBoxIsVisible. A shortcut event raised on the hosting window also opens the box, but only
 * while SearchEnabled is true. When SearchBoxIsVisible becomes true, the search part becomes
 * focusable and is flagged to take focus; when it becomes false, the part loses focusability and
 * its text is cleared. The description part is collapsed whenever the description is null or
 * whitespace.
 */
using NorveVia.UI.Framework.UiKit.Controls;
using NorveVia.UI.Framework.UiKit.Extensions;
using NorveVia.UI.Framework.UiKit.Input.Shortcuts;
using System.Windows;
using System.Windows.Controls;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.DialogHeader
{
    public class DialogHeader : ContentControl
    {
        #region Depedency Properties

        /// <summary>
        /// Defaults to false. The change callback only acts once OnApplyTemplate has found the
        /// search part, so a value set before the template exists does not adjust the part at that
        /// time.
        /// </summary>
        public static readonly DependencyProperty SearchBoxIsVisibleProperty =
            DependencyProperty.Register(nameof(SearchBoxIsVisible), typeof(bool), typeof(DialogHeader),
            new PropertyMetadata(false, OnSearchBoxIsVisibleChanged));

        public static readonly DependencyProperty NavigationCaptionProperty =
            DependencyProperty.Register(nameof(NavigationCaption), typeof(string), typeof(DialogHeader), new PropertyMetadata(null));

        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(string), typeof(DialogHeader), new PropertyMetadata(null));

        public static readonly DependencyProperty CaptionStyleProperty =
            DependencyProperty.Register(nameof(CaptionStyle), typeof(Style), typeof(DialogHeader));

        /// <summary>
        /// This PropertyMetadata overload takes only the change callback, so the description
        /// defaults to null.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register(nameof(Description), typeof(string), typeof(DialogHeader), new PropertyMetadata(DescriptionPropertyChanged));

        public static readonly DependencyProperty DescriptionStyleProperty =
            DependencyProperty.Register(nameof(DescriptionStyle), typeof(Style), typeof(DialogHeader));

        public static readonly DependencyProperty HelpButtonVisibilityProperty =
            DependencyProperty.Register(nameof(HelpButtonVisibility), typeof(Visibility), typeof(DialogHeader),
            new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty SearchEnabledProperty =
            DependencyProperty.Register(nameof(SearchEnabled), typeof(bool), typeof(DialogHeader));

        /// <summary>
        /// Two-way by default, so a binding declared without a Mode still pushes the user's search
        /// text back to its source.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register(nameof(SearchText), typeof(string), typeof(DialogHeader),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty AdditionalButtonProperty =
            DependencyProperty.Register(nameof(AdditionalButton), typeof(object), typeof(DialogHeader));

        #endregion Depedency Properties

        /// <summary>
        /// Kept in a field so that the same delegate instance goes to AddHandler and RemoveHandler.
        /// A new lambda at unload would not match the registered one, and the handler would stay
        /// attached to the window.
        /// </summary>
        private readonly RoutedEventHandler _searchShortcutHandler;
        private Button _searchButton;
        private Search _searchTextBox;
        private TextBlock _descriptionTextBlock;
        /// <summary>
        /// Remembered at load time so that unload detaches the handler from the same window it was
        /// attached to. If no window was found, it stays null and both calls are skipped.
        /// </summary>
        private Window _window;


        static DialogHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHeader),
                new FrameworkPropertyMetadata(typeof(DialogHeader)));
        }

        public DialogHeader()
        {
            _searchShortcutHandler = (sender, args) => ShowSearchBox();

            this.WhenLoaded(() =>
            {
                _window = this.GetWindow();
                _window?.AddHandler(WindowShortcutBehavior.ShortcutEvent, _searchShortcutHandler);
            });

            this.WhenUnloaded(() =>
            {
                _window?.RemoveHandler(WindowShortcutBehavior.ShortcutEvent, _searchShortcutHandler);
            });
        }

        #region CLR Properties

        public bool SearchBoxIsVisible
        {
            get => (bool)GetValue(SearchBoxIsVisibleProperty);
            set => SetValue(SearchBoxIsVisibleProperty, value);
        }

        /// <summary>
        /// Reads the current SearchBoxIsVisible rather than e.NewValue; the two branches are
        /// mutually exclusive. Nothing happens if the template has no search part.
        /// </summary>
        private static void OnSearchBoxIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dialog = d as DialogHeader;
            if (dialog?._searchTextBox != null)
            {
                if (dialog.SearchBoxIsVisible)
                {
                    dialog._searchTextBox.Focusable = true;
                    dialog._searchTextBox.SetFocusFlag = true;
                }

                if (!dialog.SearchBoxIsVisible)
                {
                    dialog._searchTextBox.Focusable = false;
                    // SetCurrentValue changes the effective text without replacing a local value
                    // or binding on the Text property. Plain assignment would overwrite a binding
                    // on Text.
                    dialog._searchTextBox.SetCurrentValue(TextBox.TextProperty, string.Empty);
                }
            }
        }

        public string NavigationCaption
        {
            get { return (string)GetValue(NavigationCaptionProperty); }
            set { SetValue(NavigationCaptionProperty, value); }
        }

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public Style CaptionStyle
        {
            get { return (Style)GetValue(CaptionStyleProperty); }
            set { SetValue(CaptionStyleProperty, value); }
        }

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        /// <summary>
        /// Only the part's Visibility is handled here; the text itself reaches the part through the
        /// template. For example, "  " collapses the block and "Backup" shows it. A change made
        /// before the template is applied is ignored here and covered by OnApplyTemplate.
        /// </summary>
        private static void DescriptionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var description = e.NewValue as string;

            if (!(obj is DialogHeader dialog) || dialog._descriptionTextBlock is null)
            {
                return;
            }

            var descriptionTextBlock = dialog._descriptionTextBlock;
            descriptionTextBlock.Visibility = string.IsNullOrWhiteSpace(description) ? Visibility.Collapsed : Visibility.Visible;
        }

        public Style DescriptionStyle
        {
            get { return (Style)GetValue(DescriptionStyleProperty); }
            set { SetValue(DescriptionStyleProperty, value); }
        }

        public Visibility HelpButtonVisibility
        {
            get => (Visibility)GetValue(HelpButtonVisibilityProperty);
            set => SetValue(HelpButtonVisibilityProperty, value);
        }

        public bool SearchEnabled
        {
            get => (bool)GetValue(SearchEnabledProperty);
            set => SetValue(SearchEnabledProperty, value);
        }
        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        public object AdditionalButton
        {
            get { return GetValue(AdditionalButtonProperty); }
            set { SetValue(AdditionalButtonProperty, value); }
        }

        #endregion CLR Properties

        #region Methods

        /// <summary>
        /// Each part is looked up by name, and a part that is missing or of another type becomes
        /// null, so the step that uses it is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _searchTextBox = GetTemplateChild("PART_SearchText") as Search;
            _searchButton = GetTemplateChild("PART_SearchButton") as Button;
            _descriptionTextBlock = GetTemplateChild("PART_Description") as TextBlock;

            if (_searchButton is not null)
                _searchButton.Click += (sender, args) => SearchBoxIsVisible = !SearchBoxIsVisible;

            // Starts non-focusable to match SearchBoxIsVisible's default of false.
            if (_searchTextBox is not null)
                _searchTextBox.Focusable = false;

            // Covers the initial state, because DescriptionPropertyChanged returns early while the
            // description part is still null.
            if (_descriptionTextBlock is not null && string.IsNullOrWhiteSpace(_descriptionTextBlock.Text))
                _descriptionTextBlock.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only ever opens the box. Closing happens through the button's toggle or by setting
        /// SearchBoxIsVisible to false.
        /// </summary>
        private void ShowSearchBox()
        {
            if (!SearchEnabled)
            {
                return;
            }

            SearchBoxIsVisible = true;
        }

        #endregion Methods
    }
}
