// Stand-in for the maker's framework: the registry as IRegistry (values by full key path, hive\key, and value name),
// WindowsRegistry over Microsoft.Win32.Registry, and PersistentStorageBase, which reads and saves
// through a key-value storage.
using System;
using NorveVia.UI.Framework.Storage.KeyValue;

namespace NorveVia.UI.Framework.Storage
{
    public interface IRegistry
    {
        object GetValue(string keyName, string valueName);

        void SetValue(string keyName, string valueName, object value);
    }

    /// <summary>The Windows registry, for Windows hosts.</summary>
    public sealed class WindowsRegistry : IRegistry
    {
        public object GetValue(string keyName, string valueName) => Microsoft.Win32.Registry.GetValue(keyName, valueName, null);

        public void SetValue(string keyName, string valueName, object value) => Microsoft.Win32.Registry.SetValue(keyName, valueName, value);
    }

    public abstract class PersistentStorageBase
    {
        private readonly IKeyValueStorage _keyValueStorage;

        protected PersistentStorageBase(IKeyValueStorage keyValueStorage)
        {
            _keyValueStorage = keyValueStorage ?? throw new ArgumentNullException(nameof(keyValueStorage));
        }

        protected object Read(string key) => _keyValueStorage.GetValue(key);

        protected bool Save(string key, string value) => _keyValueStorage.SetValue(key, value);
    }
}
