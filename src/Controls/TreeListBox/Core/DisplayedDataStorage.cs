/*
 * Resolves and caches, for each displayed item, the values of one ordered list of property paths,
 * and serves them for sorting and for text filtering in the tree list. The constructor builds that
 * list from the explicit names plus the distinct binding paths, and keeps one converter per bound
 * path. Each item gets an ItemDescriptor that reads every path by reflection and runs its
 * converter. It stores the raw sort values and their lowercased string forms in the same order, so
 * one index into the path list addresses both. ItemChanged drops an item's descriptor so the next
 * read rebuilds it, while property arrays per type and path indexes per type name are kept across
 * items.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.UiKit.Localization.Markup.Extensions.Strings;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core {
  public sealed class DisplayedDataStorage {
    private const char PropertyDelimiter = '.';
    private const string SelfPropertyName = ".";
    /// <summary>
    /// Maps "TypeName.propName" (short type name) to the path's position in _valuablePropertyNames,
    /// or -1; for example type Folder and path "Size" give the key "Folder.Size".
    /// </summary>
    private readonly Dictionary<string, int> _typeAndPropertyNameToIndex = new Dictionary<string, int>();
    /// <summary>
    /// One descriptor per item object, found by the item's own equality and removed only by
    /// ItemChanged.
    /// </summary>
    private readonly ConcurrentDictionary<object, ItemDescriptor> _valueCache = new ConcurrentDictionary<object, ItemDescriptor>();
    private readonly ConcurrentDictionary<Type, PropertyInfo[]> _typePropertyMap = new ConcurrentDictionary<Type, PropertyInfo[]>();
    private readonly Dictionary<string, Func<object, object>> _valueConverters;
    private readonly List<string> _valuablePropertyNames;
    /// <summary>
    /// Returned by GetValue when a path is not in the list, so such a column sorts every item as an
    /// empty string.
    /// </summary>
    private readonly object _defaultValueForNotFoundProperties = string.Empty;

    public DisplayedDataStorage(IEnumerable<Binding> valueBindings, IEnumerable<string> valuablePropertyNames) {
      Guard.ArgumentIsNotNull(valueBindings);
      Guard.ArgumentIsNotNull(valuablePropertyNames);
      // Explicit names come first, then the binding paths, and binding paths are not deduplicated
      // against the names; names ["Size"] with bindings on "Name" and on no path give ["Size",
      // "Name", "."], and a name in both lists is found at its first position by IndexOf.
      _valuablePropertyNames = valuablePropertyNames.Where(v => !string.IsNullOrWhiteSpace(v))
                                                    .Concat(valueBindings.Select(GetPropertyName).Distinct())
                                                    .ToList();
      // One value is kept per path, so where several bindings on the same path carry a converter,
      // the first one's converter is used.
      _valueConverters = valueBindings.Where(b => b.Converter != null).GroupBy(GetPropertyName).ToDictionary(g => g.Key, g => GetConverter(g.First()));
    }

    public IEnumerable<string> GetFilterValues(object obj, ICollection<string> interestingPropertyNames) {
      var descriptor = GetValueDescriptor(obj);
      return descriptor.GetFilterValuesBy(interestingPropertyNames);
    }

    public object GetValue(object obj, string propName) {
      if (obj == null)
        return null;

      // This check comes after the null test, so a null item returns null even when propName is
      // empty.
      Guard.ArgumentIsNotNullOrEmpty(propName, "SortPropertyDescriptor or SortPropertyName must be set for column");
      int sortValueIdx = GetOrCreateSortIndex(obj, propName);
      // An index of -1 means the path is not in the list, and the empty-string default is returned
      // instead of indexing.
      return sortValueIdx >= 0 ? GetValueDescriptor(obj).SortValues[sortValueIdx] : _defaultValueForNotFoundProperties;
    }

    public void ItemChanged(object obj) {
      // Only the cached descriptor is dropped; the next GetValue or GetFilterValues builds a new
      // one from the item's current property values.
      _valueCache.TryRemove(obj, out _);
    }

    private int GetOrCreateSortIndex(object obj, string propName) {
      var objType = obj.GetType();
      string objTypeName = objType.Name;

      string typeAndPropName = objTypeName + PropertyDelimiter + propName;
      int idx;
      if (!_typeAndPropertyNameToIndex.TryGetValue(typeAndPropName, out idx)) {
        // Looking up the index builds the whole descriptor for obj if it is not cached yet.
        idx = GetValueDescriptor(obj).GetSortValueIndexPropertyName(propName);
        _typeAndPropertyNameToIndex[typeAndPropName] = idx;
      }
      return idx;
    }

    private ItemDescriptor GetValueDescriptor(object obj) {
      // The GetOrAdd factory itself calls AddOrUpdate on the same dictionary, which adds a fresh
      // descriptor or, if one was added meanwhile, refreshes it with Update and returns it.
      return _valueCache.GetOrAdd(obj, AddOrUpdateValue);
    }

    private ItemDescriptor AddOrUpdateValue(object item) {
      return _valueCache.AddOrUpdate(item, obj => new ItemDescriptor(obj, this), (obj, oldDesc) => {
        oldDesc.Update();
        return oldDesc;
      });
    }

    private Func<object, object> GetConverter(Binding binding) {
      // The converter is called with TextBlock as the target type and with the binding's own
      // parameter and culture.
      return value => binding.Converter.Convert(value, typeof(TextBlock), binding.ConverterParameter, binding.ConverterCulture);
    }

    private string GetPropertyName(Binding binding) {
      string path = binding.Path?.Path;
      // A null path, an empty path and "." all become ".", which GetValue reads as the item
      // itself.
      return string.Equals(path, SelfPropertyName) || string.IsNullOrEmpty(path) ? SelfPropertyName : path;
    }

    private class ItemDescriptor {
      private List<string> _allValuesAsStringOrNull;
      private readonly object _item;
      private readonly DisplayedDataStorage _storage;

      public ItemDescriptor(object item, DisplayedDataStorage storage) {
        _item = item;
        _storage = storage;
        FilterValues = new List<string>();
        SortValues = new List<object>();
        Update();
      }

      public List<string> FilterValues { get; set; }

      public List<object> SortValues { get; set; }

      public void Update() {
        SortValues = new List<object>(GetAllValues(_item));
        // Only null, strings and value types keep a string form, and other objects become null but
        // keep their slot, so indexes stay aligned with SortValues; [42, "Doc", folderObject]
        // gives ["42", "doc", null].
        _allValuesAsStringOrNull = SortValues.Select(v => v == null || v is string || v.GetType().IsValueType ? v : null)
                                             .Select(v => v?.ToString().ToLower(CultureInfo.InvariantCulture))
                                             .ToList();
        // FilterValues drops the nulls, so its positions no longer match the path list.
        FilterValues = _allValuesAsStringOrNull.Where(v => v != null).ToList();
      }

      public IEnumerable<string> GetFilterValuesBy(ICollection<string> propertyNames) {
        // An empty name list yields no values, so the item cannot match through displayed data.
        if (propertyNames.Count == 0)
          return Enumerable.Empty<string>();

        IEnumerable<int> propertyIndexes = propertyNames.Select(GetSortValueIndexPropertyName);
        // Names not in the path list (-1) are skipped, and so are values with no string form.
        return propertyIndexes.Where(i => i >= 0)
                              .Select(i => _allValuesAsStringOrNull[i])
                              .Where(v => v != null);
      }

      public int GetSortValueIndexPropertyName(string propName) {
        return _storage._valuablePropertyNames.IndexOf(propName);
      }

      private IEnumerable<object> GetAllValues(object item) {
        return item == null
                 ? Enumerable.Empty<object>()
                 : _storage._valuablePropertyNames
                          .Select(pName => GetRealValue(GetValue(item, pName), pName));
      }

      private PropertyInfo[] GetPropertyInfo(object item) {
        PropertyInfo[] properties;
        var type = item.GetType();
        if (!_storage._typePropertyMap.TryGetValue(type, out properties)) {
          properties = type.GetProperties().ToArray();
          // Two threads may reflect the same type at once; the last array written stays in the
          // map.
          _storage._typePropertyMap.AddOrUpdate(type, properties, (t, oldValue) => properties);
        }
        return properties;
      }

      private object GetValue(object item, string propName) {
        Guard.ArgumentIsNotNullOrEmpty(propName, "propName must not be null or empty");
        if (string.Equals(propName, SelfPropertyName))
          return item;

        // A dotted path is walked one segment at a time: "Owner.Name" reads Owner, then Name on
        // the result. A null value or a missing property on the way gives null instead of an
        // exception, while an empty segment as in "a..b" fails the assertion.
        string[] parts = propName.Split(PropertyDelimiter);
        Guard.Assert(!parts.Any(string.IsNullOrWhiteSpace), $"Invalid property path '{propName}'");

        object valueObject = item;
        foreach (string part in parts) {
          if (valueObject == null)
            return null;

          // Each segment is matched by exact, case-sensitive name against the runtime type of the
          // current value.
          var propInfo = GetPropertyInfo(valueObject).FirstOrDefault(p => string.Equals(p.Name, part));
          if (propInfo == null)
            return null;

          valueObject = propInfo.GetValue(valueObject, null);
        }
        return valueObject;
      }

      private object GetRealValue(object value, string propName) {
        Func<object, object> converter;
        if (_storage._valueConverters.TryGetValue(propName, out converter)) {
          object newValue = converter.Invoke(value);
          var loc = newValue as LocExtension;
          // Localization markup returned by a converter is turned into its constant string, so it
          // can be sorted and filtered like text.
          return loc == null ? newValue : loc.ProvideConstantStringValue();
        }
        return value;
      }
    }
  }
}
