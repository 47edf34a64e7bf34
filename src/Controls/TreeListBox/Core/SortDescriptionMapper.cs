/*
 * Maps grid view columns to property paths and reads a column's sort value for an item from
 * DisplayedDataStorage. GetPropertyName and GetValue throw KeyNotFoundException for a column that
 * has no entry. ContainMapping checks this first, and treats a null or empty path as unmapped.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core {
  public class SortDescriptionMapper {
    private readonly DisplayedDataStorage _displayedDataStorage;
    private readonly Dictionary<GridViewColumn, string> _columnToPropName;

    public SortDescriptionMapper(Dictionary<GridViewColumn, string> columnToPropName, DisplayedDataStorage displayedDataStorage) {
      _displayedDataStorage = displayedDataStorage;
      _columnToPropName = columnToPropName;
    }

    public string GetPropertyName(GridViewColumn col) {
      return _columnToPropName[col];
    }

    public object GetValue(GridViewColumn col, object obj) {
      // The value comes from the storage's cache, already passed through the binding converter for
      // that path if it has one.
      return _displayedDataStorage.GetValue(obj, _columnToPropName[col]);
    }

    public bool ContainMapping(GridViewColumn col) {
      string propName;
      if (_columnToPropName.TryGetValue(col, out propName)) {
        return !string.IsNullOrEmpty(propName);
      }
      return false;
    }
  }
}
