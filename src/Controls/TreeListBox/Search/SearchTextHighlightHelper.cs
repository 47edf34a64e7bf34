using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Search
{
    /// <summary>
    /// Helper class that searches for text in a TextBlock instance and highlights
    /// the occurences of that text found within TextBlock by adding a
    /// <see cref="Run"/> element with the given background <see cref="Brush"/>.
    /// </summary>
    public static class SearchTextHighlightHelper
    {
        /// <summary>
        /// Searches for the search string in the text block's text and highlights
        /// all found occurrences.
        /// </summary>
        public static void HighlightText(
            this TextBlock textBlock, string displayText, string textToHighlight, Brush textBackgroundBrush)
        {
            // The empty check also keeps IndexOf from matching at every position and looping
            // forever.
            if (string.IsNullOrEmpty(textToHighlight)) return;

            textBlock.Inlines.Clear();

            // The search ignores case, so a cased match from the caller still finds other casings.
            // A match is as long as it is in the text, which may differ from the searched length;
            // a match of no characters, as for ignorable characters, ends the search.
            var compareInfo = CultureInfo.CurrentCulture.CompareInfo;
            var searchTextIndex = compareInfo.IndexOf(displayText, textToHighlight, CompareOptions.IgnoreCase, out var matchLength);

            var currentTextIndex = 0;
            while (searchTextIndex > -1 && matchLength > 0)
            {
                textBlock.Inlines.Add(CreateDefaultInline(displayText.Substring(currentTextIndex, searchTextIndex - currentTextIndex)));
                textBlock.Inlines.Add(CreateHighlightedInline(displayText.Substring(searchTextIndex, matchLength), textBackgroundBrush));

                // Searching continues after the match, so matches do not overlap; for "aaa" and
                // "aa" only the first two characters are highlighted.
                currentTextIndex = searchTextIndex + matchLength;
                searchTextIndex = compareInfo.IndexOf(displayText.AsSpan(currentTextIndex), textToHighlight, CompareOptions.IgnoreCase, out matchLength);
                searchTextIndex = searchTextIndex > -1 ? searchTextIndex + currentTextIndex : searchTextIndex;
            }

            // The tail after the last match is added even when it is empty.
            textBlock.Inlines.Add(CreateDefaultInline(displayText.Substring(currentTextIndex, displayText.Length - currentTextIndex)));
        }

        private static Inline CreateDefaultInline(string inlineText)
        {
            return new Run(inlineText);
        }

        private static Inline CreateHighlightedInline(string inlineText, Brush brush)
        {
            return new Run(inlineText) {Background = brush };
        }
    }
}
