/*
 * Reads and writes per-column user settings for one named view through the persistent storage.
 * Each column is keyed by its index written as an invariant-culture string, and each known index
 * has a default settings object. Reading the default or the current settings for an index missing
 * from the defaults throws KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Globalization;
using NorveVia.UI.Framework.Guards;
using NorveVia.Pure.RestoreTool.Visuals.PersistentStorage;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core {
  public sealed class GridColumnSettingsCollection {
    private readonly Dictionary<int, UserGridColumnSettings> _defaultSettings;
    private readonly UserGridColumnPersistentStorage _userPersistentStorage;
    private readonly string _viewName;

    public GridColumnSettingsCollection(string viewName, Dictionary<int, UserGridColumnSettings> defaultSettings, UserGridColumnPersistentStorage userPersistenceStorage) {
      Guard.ArgumentIsNotNullOrWhiteSpace(viewName, "viewName must not be null or white space");
      Guard.ArgumentIsNotNull(defaultSettings);
      Guard.ArgumentIsNotNull(userPersistenceStorage);
      _viewName = viewName;
      _defaultSettings = defaultSettings;
      _userPersistentStorage = userPersistenceStorage;
    }

    public UserGridColumnSettings GetDefaultSettings(int colIndex) {
      return _defaultSettings[colIndex];
    }

    public void RestoreDefault() {
      foreach (var kvp in _defaultSettings) {
        // The default instances themselves are passed to storage for every column in the default
        // dictionary.
        SetColumnSettings(kvp.Key, kvp.Value);
      }
    }

    public UserGridColumnSettings GetColumnSettings(int colIndex) {
      string key = colIndex.ToString(CultureInfo.InvariantCulture);
      // The column's default is passed along to storage with the view name and the key.
      return _userPersistentStorage.GetColumnSettings(_viewName, key, _defaultSettings[colIndex]);
    }

    public void SetColumnSettings(int colIndex, UserGridColumnSettings settings) {
      Guard.ArgumentIsNotNull(settings);
      string key = colIndex.ToString(CultureInfo.InvariantCulture);
      _userPersistentStorage.SetColumnSettings(_viewName, key, settings);
    }

    /// <summary>
    /// This is a read-modify-write: it fetches the current settings, lets action change them, then
    /// stores them under the same key.
    /// </summary>
    public void UpdateColumnSettings(int colIndex, System.Action<UserGridColumnSettings> action) {
      Guard.ArgumentIsNotNull(action);
      var settings = GetColumnSettings(colIndex);
      action.Invoke(settings);
      SetColumnSettings(colIndex, settings);
    }
  }
}
