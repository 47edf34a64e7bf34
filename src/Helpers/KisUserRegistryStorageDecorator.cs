/*
 * Concrete current-user storage decorator whose backing store is a registry storage service rooted
 * at the product's current-user registry path. That service uses the registry implementation
 * resolved from the service locator. Each GetStorage call builds a new service, so the locator
 * must already hold the registry service when this runs.
 */
using NorveVia.UI.Framework.Storage.KeyValue;
using NorveVia.Pure.RestoreTool.Visuals.Services;
using NorveVia.UI.Framework.IoC;

namespace NorveVia.Pure.RestoreTool.Visuals.Helpers;

public sealed class KisUserRegistryStorageDecorator : CurrentUserRegistryStorageDecorator
{
    public KisUserRegistryStorageDecorator()
        : base(GetStorage())
    {
    }

    public static IKeyValueStorage GetStorage()
    {
        return new RegistryStorageService(Constants.CurrentUserProductRegistryPath, ServiceLocator.GetService<UI.Framework.Storage.IRegistry>());
    }
}
