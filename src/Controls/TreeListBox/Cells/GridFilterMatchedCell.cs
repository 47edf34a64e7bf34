/*
 * Shows, in a text cell, which values of its row item matched the filter of the enclosing
 * TreeListBox, and highlights each matching piece. On load the cell finds the nearest TreeListBox
 * among its visual parents, subscribes to its FilterApplied event and renders once. Each
 * FilterApplied redraws the cell, and unload unsubscribes. Rendering goes from the filter text and
 * DataContext to the key/value pairs the list box reports for that item. It then builds inlines
 * grouped by key: a light-weight key and separator, then each value in semibold, with the filter's
 * occurrences given the background brush from SearchTextHighlightBehavior.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Cells;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Search;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.UiKit.Extensions;

public class GridFilterMatchedCell : GridTextCell
{
    private TreeListBox _treeListBox;
    /// <summary>
    /// The delegate is created once in the constructor, so RemoveHandler on unload gets the same
    /// instance that AddHandler registered.
    /// </summary>
    private readonly RoutedEventHandler _filterAppliedHandler;
    
    public string MatchesSeparator { get; set; } = "; ";
    public string CriterionValueSeparator { get; set; } = ":";

    public GridFilterMatchedCell()
    {
        _filterAppliedHandler = OnFilterApplied;
        
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }
    
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Looked up on each load, because the visual parent exists only once the cell is in the
        // tree. If none is found, the cell stays empty and gets no filter events.
        _treeListBox = this.FindVisualParent<TreeListBox>();
        _treeListBox?.AddHandler(TreeListBox.FilterAppliedEvent, _filterAppliedHandler);
        UpdateMatchedText();
    }
    
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _treeListBox?.RemoveHandler(TreeListBox.FilterAppliedEvent, _filterAppliedHandler);
    }
    
    private void OnFilterApplied(object sender, RoutedEventArgs e)
    {
        UpdateMatchedText();
    }
    
    private void UpdateMatchedText()
    {
        var filter = _treeListBox?.Filter;
        // A null or empty filter, or a missing list box, clears the text instead of leaving
        // earlier matches.
        if (string.IsNullOrEmpty(filter))
        {
            Text = string.Empty;
            return;
        }
        
        var item = DataContext;
        if (item == null)
        {
            Text = string.Empty;
            return;
        }
        
        UpdateMatchedText(item, filter);
    }
    
    private void UpdateMatchedText(object item, string filter)
    {
        var matched = _treeListBox.GetFilteredValuesForItem(item);
        if (matched.Any())
        {
            UpdateMatchedText(matched, filter);
        }
        else
        {
            Text = string.Empty;
        }
    }
    
    private void UpdateMatchedText(IEnumerable<KeyValuePair<string, string>> matched, string filter)
    {
        var backgroundBrush = SearchTextHighlightBehavior.GetTextBackground(this);

        // Previous inlines are dropped, so each filter change renders from scratch.
        Inlines.Clear();
        var firstMatch = true;
        // Pairs with the same key form one group, in order of first appearance. For example,
        // (Name,a),(Path,b),(Name,c) renders as "Name: a c; Path: b" with the default separators.
        foreach (var group in matched.GroupBy(m => m.Key, m => m.Value))
        {
            if (firstMatch)
            {
                firstMatch = false;
            }
            else
            {
                Inlines.Add(CreateDefaultInline(MatchesSeparator));
            }

            Inlines.Add(CreateCriterionText(group.Key));
            foreach (var text in group)
            {
                Inlines.Add(CreateDefaultInline(" "));
                Inlines.Add(CreateMatchedText(text, filter, backgroundBrush));
            }
        }
    }
    
    private Inline CreateCriterionText(string text)
    {
        Guard.ArgumentIsNotNull(text);
        
        var span = new Span { FontWeight = FontWeights.Light };
        span.Inlines.Add(CreateDefaultInline(text));
        span.Inlines.Add(CreateDefaultInline(CriterionValueSeparator));
        return span;
    }
    
    private Inline CreateMatchedText(string text, string textToHighlight, Brush highlightedTextBrush)
    {
        Guard.ArgumentIsNotNull(text);
        Guard.ArgumentIsNotNull(textToHighlight);
        Guard.ArgumentIsNotNull(highlightedTextBrush);
        
        Span span = new Span { FontWeight = FontWeights.SemiBold };
        // The search is case-insensitive in the current culture, so the highlighted run keeps the
        // value's own casing. For "abcABC" with filter "bc", the runs are "a", [bc], "A", [BC],
        // "". A match is as long as it is in the value, which may differ from the filter's length;
        // a match of no characters, as for a filter of ignorable characters, ends the search.
        var compareInfo = CultureInfo.CurrentCulture.CompareInfo;
        int pos = compareInfo.IndexOf(text, textToHighlight, CompareOptions.IgnoreCase, out var matchLength);
        int startPos = 0;
        while (pos > -1 && matchLength > 0)
        {
            span.Inlines.Add(CreateDefaultInline(text.Substring(startPos, pos - startPos)));
            span.Inlines.Add(CreateHighlightedInline(text.Substring(pos, matchLength), highlightedTextBrush));
            startPos = pos + matchLength;
            // Searching the remainder as a span returns an index relative to startPos, which the
            // next line shifts back to an index into the whole text.
            pos = compareInfo.IndexOf(text.AsSpan(startPos), textToHighlight, CompareOptions.IgnoreCase, out matchLength);
            pos = pos > -1 ? pos + startPos : pos;
        }
        
        // Adds the tail after the last match, or the whole text when nothing matched; this run may
        // be empty.
        span.Inlines.Add(CreateDefaultInline(text.Substring(startPos, text.Length - startPos)));
        return span;
    }
    
    private Inline CreateDefaultInline(string inlineText) => new Run(inlineText);

    private Inline CreateHighlightedInline(string inlineText, Brush brush) => new Run(inlineText) { Background = brush };
}
