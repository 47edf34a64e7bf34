// Stand-in for the maker's framework: key-value storage. RegistryKeyValueStorage keeps keys such as \a\b\value
// under its root (key root\a\b, value name "value") in an IRegistry, reports a failing read or write
// to OnException, reads it as missing and saves it as false. KeyValueStorageExtension decorates
// another storage.
using System;
using NorveVia.UI.Framework.Log;

namespace NorveVia.UI.Framework.Storage.KeyValue
{
    public interface IKeyValueStorage
    {
        /// <summary>Null when the key is missing.</summary>
        object GetValue(string key);

        /// <summary>False when the value could not be stored.</summary>
        bool SetValue(string key, object value);
    }

    public abstract class KeyValueStorageExtension : IKeyValueStorage
    {
        private readonly IKeyValueStorage _keyValueStorage;

        protected KeyValueStorageExtension(IKeyValueStorage keyValueStorage)
        {
            _keyValueStorage = keyValueStorage ?? throw new ArgumentNullException(nameof(keyValueStorage));
        }

        public virtual object GetValue(string key) => _keyValueStorage.GetValue(key);

        public virtual bool SetValue(string key, object value) => _keyValueStorage.SetValue(key, value);
    }

    public class RegistryKeyValueStorage : IKeyValueStorage
    {
        private static readonly ComponentTracer Tracer = ComponentTracer.Get("Storage");
        private readonly string _root;
        private readonly IRegistry _registry;

        public RegistryKeyValueStorage(string root, IRegistry registry)
        {
            _root = root.TrimEnd('\\');
            _registry = registry ?? throw new ArgumentNullException(nameof(registry));
        }

        public object GetValue(string key)
        {
            var (keyName, valueName) = Split(key);
            try
            {
                return _registry.GetValue(keyName, valueName);
            }
            catch (Exception exception)
            {
                OnException(exception, $"Cannot read {keyName}\\{valueName}");
                return null;
            }
        }

        public bool SetValue(string key, object value)
        {
            var (keyName, valueName) = Split(key);
            try
            {
                _registry.SetValue(keyName, valueName, value);
                return true;
            }
            catch (Exception exception)
            {
                OnException(exception, $"Cannot write {keyName}\\{valueName}");
                return false;
            }
        }

        protected virtual void OnException(Exception exception, string message)
        {
            Tracer.TraceError($"{message}: {exception}");
        }

        private (string KeyName, string ValueName) Split(string key)
        {
            var path = key.Trim('\\');
            var separator = path.LastIndexOf('\\');
            return separator < 0
                       ? (_root, path)
                       : ($@"{_root}\{path.Substring(0, separator)}", path.Substring(separator + 1));
        }
    }
}
