/*
 * Holds the search settings: the text, which property paths to search, the extra filter sources,
 * and how many source matches to keep per item.
 */
using System;
using System.Collections.Generic;
using NorveVia.UI.Framework.Guards;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core {
  public sealed class FilterOptions {
    private ICollection<string> _propertyNames = new string[0];

    /// <summary>
    /// It starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public event EventHandler SearchTextChangedEvent = (s, e) => { };

    private string _searchText;

    public ICollection<string> PropertyNames {
      get { return _propertyNames; }
      set {
        Guard.ArgumentIsNotNull(value);
        _propertyNames = value;
      }
    }

    public string SearchText {
      get { return _searchText; }
      set {
        Guard.ArgumentIsNotNull(value);
        // Setting the current text again returns early and raises no event.
        if (_searchText == value)
          return;

        _searchText = value;
        SearchTextChangedEvent(this, EventArgs.Empty);
      }
    }

    public int MaxMatchedResultsCount { get; set; } = 1;

    public ICollection<Filter.FilterSource> FilterSources { get; set; }
  }
}
