/*
 * Abstract key-value storage wrapper that rejects a null key or a null value before handing the
 * write to the wrapped storage. All other operations are left to the base extension.
 */
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Storage.KeyValue;

namespace NorveVia.Pure.RestoreTool.Visuals.Helpers;

public abstract class CurrentUserRegistryStorageDecorator : KeyValueStorageExtension
{
    protected CurrentUserRegistryStorageDecorator(IKeyValueStorage keyValueStorage)
        : base(keyValueStorage)
    {
    }

    public override bool SetValue(string key, object value)
    {
        Guard.ArgumentIsNotNull(key);
        Guard.ArgumentIsNotNull(value);

        return base.SetValue(key, value);
    }
}
