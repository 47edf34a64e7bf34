/*
 * Markup extension that supplies the localized product name. The name is asked from the registered
 * provider on first use and then reused for every later request in the process.
 */
using NorveVia.Pure.RestoreTool.Visuals.Interfaces;
using NorveVia.UI.Framework.IoC;
using System;
using System.Windows.Markup;

namespace NorveVia.Pure.RestoreTool.Visuals.MarkupExtensions;

public sealed class LocalizedProductNameExtension : MarkupExtension
{
    /// <summary>
    /// Lazy in its default thread-safe mode runs the lookup at most once. If the lookup throws,
    /// that exception is cached and rethrown on later uses.
    /// </summary>
    private static readonly Lazy<string> ProductName = new Lazy<string>(GetProductName);

    public override object ProvideValue(IServiceProvider serviceProvider) => ProductName.Value;

    private static string GetProductName()
        => ServiceLocator.GetService<ILocalizedProductNameProvider>().GetProductName();
}
