/*
 * Persists each grid column's layout for a named view in key-value storage: visibility, width and
 * display index. Each setting is one entry under a path built from the view and column names.
 * Values are written as text and converted back to bool or int on read. A column counts as stored
 * only when all three entries are present; otherwise the getters fall back to a copy of the
 * supplied default, or to null.
 */
using NorveVia.UI.Core.Log;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Log;
using NorveVia.UI.Framework.Storage;
using NorveVia.UI.Framework.Storage.KeyValue;
using System;
using System.Diagnostics;

namespace NorveVia.Pure.RestoreTool.Visuals.PersistentStorage;

public class UserGridColumnPersistentStorage : PersistentStorageBase
{
    private const string VisibilityKey = "visibility";
    private const string WidthKey = "width";
    private const string DisplayIndexKey = "displayIndex";
    private const string RootKey = "GridsSettings";

    private static readonly ComponentTracer Trace = ComponentTracer.Get(CoreTraceComponents.PersistentStorage);

    public UserGridColumnPersistentStorage(IKeyValueStorage keyValueStorage) : base(keyValueStorage)
    {
    }

    public UserGridColumnSettings GetColumnSettings(string viewName, string columnName, UserGridColumnSettings defaultValue)
    {
        Guard.ArgumentIsNotNullOrWhiteSpace(viewName, "viewName must not be null or white space");
        Guard.ArgumentIsNotNullOrWhiteSpace(columnName, "columnName must not be null or white space");
        Guard.ArgumentIsNotNull(defaultValue);

        // Reads stop at the first missing entry, so a partially written column is treated as
        // absent.
        if (TryGetColumnParameter(viewName, columnName, VisibilityKey, out bool isVisible) &&
            TryGetColumnParameter(viewName, columnName, WidthKey, out int width) &&
            TryGetColumnParameter(viewName, columnName, DisplayIndexKey, out int displayIndex))
        {
            return new UserGridColumnSettings
            {
                DisplayIndex = displayIndex,
                Width = width,
                IsVisible = isVisible,
            };
        }

        // A clone is returned so callers can change the result without altering the shared default
        // object.
        return defaultValue.Clone();
    }

    public UserGridColumnSettings TryGetColumnSettings(string viewName, string columnName)
    {
        Guard.ArgumentIsNotNullOrWhiteSpace(viewName, "viewName must not be null or white space");
        Guard.ArgumentIsNotNullOrWhiteSpace(columnName, "columnName must not be null or white space");

        if (TryGetColumnParameter(viewName, columnName, VisibilityKey, out bool isVisible) &&
            TryGetColumnParameter(viewName, columnName, WidthKey, out int width) &&
            TryGetColumnParameter(viewName, columnName, DisplayIndexKey, out int displayIndex))
        {
            return new UserGridColumnSettings
            {
                DisplayIndex = displayIndex,
                Width = width,
                IsVisible = isVisible,
            };
        }

        return null;
    }

    public void SetColumnSettings(string viewName, string columnName, UserGridColumnSettings value)
    {
        Guard.ArgumentIsNotNullOrWhiteSpace(viewName, "viewName must not be null or white space");
        Guard.ArgumentIsNotNullOrWhiteSpace(columnName, "columnName must not be null or white space");
        Guard.ArgumentIsNotNull(value);

        // The three writes are independent. A failed one is only traced and the others still run,
        // which can leave a partial set that the getters ignore.
        TrySetColumnParameter(viewName, columnName, VisibilityKey, value.IsVisible);
        TrySetColumnParameter(viewName, columnName, WidthKey, value.Width);
        TrySetColumnParameter(viewName, columnName, DisplayIndexKey, value.DisplayIndex);
    }

    private bool TryGetColumnParameter<T>(string viewName, string colName, string parameterName, out T parameterValue)
    {
        object readData = Read(GetColumnKey(viewName, colName, parameterName));
        // A null read means the entry is not stored.
        if (readData == null)
        {
            parameterValue = default;
            return false;
        }

        // Convert.ChangeType parses the stored text with the current culture. Text that is not a
        // valid bool or int throws instead of returning false.
        parameterValue = (T)Convert.ChangeType(readData, typeof(T));
        return true;
    }

    private void TrySetColumnParameter<T>(string viewName, string colName, string parameterName, T data)
    {
        // Convert.ToString writes True or False for bools and digits for ints, which ChangeType
        // reads back.
        bool isOk = Save(GetColumnKey(viewName, colName, parameterName), Convert.ToString(data));
        if (!isOk)
        {
            Trace.TraceInformation($"Failed to set column parameter: view {viewName}, col {colName}, param {parameterName}, data {data}");
        }
    }

    private static string GetColumnKey(string viewKey, string columnKey, string property)
    {
        // Example: view Backups, column Name and property width give
        // \GridsSettings\Backups\Name\width.
        return $@"\{RootKey}\{viewKey}\{columnKey}\{property}";
    }
}
