using System.Windows;
using NorveVia.Pure.RestoreTool.Visuals.Interfaces;
using NorveVia.UI.Core.Localization.Resources;
using NorveVia.UI.Framework.IoC;
using NorveVia.UI.Framework.Storage;

namespace NorveVia.Pure.RestoreTool.Visuals.Example;

/// <summary>
/// The host's part: what the library asks a host for is registered before the first window.
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        // Column layouts are kept in the registry (KisUserRegistryStorageDecorator asks for it).
        ServiceLocator.RegisterInstance<IRegistry>(new WindowsRegistry());
        // LocalizedProductNameExtension asks for the product name.
        ServiceLocator.RegisterInstance<ILocalizedProductNameProvider>(new ProductNameProvider());
        base.OnStartup(e);
    }

    private sealed class ProductNameProvider : ILocalizedProductNameProvider
    {
        public string GetProductName() => LocalizedResourcesProvider.GetResourceString("ProductName");
    }
}
