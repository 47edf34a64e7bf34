/*
 * Attached properties that set a TextBlock's text and mark a search string in it with a background
 * brush. A change to any of Text, HighlightText or TextBackground rebuilds the block through
 * UpdateRuns. UpdateRuns finds the search string in the text without regard to case. It then
 * passes the matched substring, in the text's own casing, and the brush to the HighlightText
 * extension, which splits the block into plain and highlighted runs. The callbacks cast their
 * target to TextBlock, so these properties only work on TextBlocks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Search
{
    /// <summary>
    /// Behavior that highlights the search text in textblocks.
    /// </summary>
    public class SearchTextHighlightBehavior
    {
        public static readonly DependencyProperty TextProperty =
          DependencyProperty.RegisterAttached("Text", typeof(string), typeof(SearchTextHighlightBehavior), new PropertyMetadata(string.Empty, TextChangedCallback));

        /// <summary>
        /// The default brush is Colors.Gold at 0.3 opacity. Changing the brush rebuilds the runs,
        /// so highlights already shown pick up the new brush.
        /// </summary>
        public static readonly DependencyProperty TextBackgroundProperty =
            DependencyProperty.RegisterAttached("TextBackground", typeof(Brush), typeof(SearchTextHighlightBehavior), new PropertyMetadata(new SolidColorBrush(Colors.Gold) {Opacity = 0.3}, TextBackgroundChangedCallback));

        public static readonly DependencyProperty HighlightTextProperty =
          DependencyProperty.RegisterAttached("HighlightText", typeof(string), typeof(SearchTextHighlightBehavior), new PropertyMetadata(string.Empty, HighlightTextChangedCallback));
        
        public static string GetText(UIElement element)
        {
            return (string) element.GetValue(TextProperty);
        }

        public static void SetText(UIElement element, string value)
        {
            element.SetValue(TextProperty, value);
        }

        public static Brush GetTextBackground(UIElement element)
        {
            return (Brush)element.GetValue(TextBackgroundProperty);
        }

        public static void SetTextBackground(UIElement element, Brush value)
        {
            element.SetValue(TextBackgroundProperty, value);
        }

        public static string GetHighlightText(UIElement element)
        {
            return (string) element.GetValue(HighlightTextProperty);
        }

        public static void SetHighlightText(UIElement element, string value)
        {
            element.SetValue(HighlightTextProperty, value);
        }

        private static void TextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            // The cast throws if the property is attached to anything other than a TextBlock.
            var textBlock = (TextBlock)d;

            // A null new text is treated as empty.
            UpdateRuns(textBlock, args.NewValue as string ?? string.Empty, GetHighlightText(textBlock));
        }

        private static void HighlightTextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var textBlock = (TextBlock)d;
                
            // A null text is treated as empty here too, as in TextChangedCallback.
            UpdateRuns(textBlock, GetText(textBlock) ?? string.Empty, args.NewValue as string);
        }

        private static void TextBackgroundChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var textBlock = (TextBlock)d;

            UpdateRuns(textBlock, GetText(textBlock) ?? string.Empty, GetHighlightText(textBlock));
        }

        private static void UpdateRuns(TextBlock textBlock, string text, string highlightText)
        {
            // Assigning Text replaces any runs from an earlier highlight, so an empty search
            // string leaves plain text.
            textBlock.Text = text;

            // Null or empty search text stops here, with only the plain text shown.
            if (!string.IsNullOrEmpty(highlightText))
            {
                textBlock.HighlightText(text, GetStringToHighlightInTextblock(textBlock, highlightText), GetTextBackground(textBlock));
            }
        }

        private static string GetStringToHighlightInTextblock(TextBlock textBlock, string highlightText)
        {
            // Escape makes the search literal. For example, text "Report.PDF" with search "pdf"
            // yields "PDF". With no match the result is an empty string, and the helper then
            // highlights nothing.
            return System.Text.RegularExpressions.Regex.Match(textBlock.Text, System.Text.RegularExpressions.Regex.Escape(highlightText), System.Text.RegularExpressions.RegexOptions.IgnoreCase).Value;
        }
    }
}
