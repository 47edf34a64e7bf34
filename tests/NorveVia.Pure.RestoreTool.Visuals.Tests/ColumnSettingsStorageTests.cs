using System.Collections.Generic;
using System.Linq;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core;
using NorveVia.Pure.RestoreTool.Visuals.Helpers;
using NorveVia.Pure.RestoreTool.Visuals.PersistentStorage;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.IoC;
using NorveVia.UI.Framework.Storage;
using Xunit;

namespace NorveVia.Pure.RestoreTool.Visuals.Tests;

/// <summary>
/// Column layouts stored as TreeListBox stores them, in a registry registered as a host would.
/// </summary>
public class ColumnSettingsStorageTests
{
    /// <summary>
    /// One registry serves every test, so each test opens its own view name ("RoundTrip",
    /// "Partial", "Update") to keep its keys apart from the others.
    /// </summary>
    private static readonly InMemoryRegistry Registry = new();

    static ColumnSettingsStorageTests()
    {
        // This is registered once, before any test runs. The storage decorator is built with no
        // registry, yet the asserts find its values in this registry.
        ServiceLocator.RegisterInstance<IRegistry>(Registry);
    }

    /// <summary>
    /// The defaults are column 0 at width 200 and index 0, and column 1 at width 80 and index 1,
    /// both visible. Every call builds a new collection, so reading through a second Open shows
    /// what was stored rather than what one instance holds.
    /// </summary>
    private static GridColumnSettingsCollection Open(string view) => new(view,
        new Dictionary<int, UserGridColumnSettings>
        {
            [0] = new() { Width = 200, DisplayIndex = 0, IsVisible = true },
            [1] = new() { Width = 80, DisplayIndex = 1, IsVisible = true },
        },
        new UserGridColumnPersistentStorage(new KisUserRegistryStorageDecorator()));

    /// <summary>
    /// Gives Width/DisplayIndex/IsVisible, for example "120/0/False".
    /// </summary>
    private static string Describe(UserGridColumnSettings s) => $"{s.Width}/{s.DisplayIndex}/{s.IsVisible}";

    [Fact]
    public void SettingsRoundTripThroughTheRegistry()
    {
        Open("RoundTrip").SetColumnSettings(1, new UserGridColumnSettings { Width = 120, DisplayIndex = 0, IsVisible = false });

        Assert.Equal("120/0/False", Describe(Open("RoundTrip").GetColumnSettings(1)));
        // A column's values sit under ...\GridsSettings\<view>\<column index>, with one value name
        // per setting.
        Assert.Contains(Registry.Values.Keys, k => k.Key.EndsWith(@"\GridsSettings\RoundTrip\1") && k.Value == "width");
    }

    [Fact]
    public void APartlyStoredColumnFallsBackToItsDefault()
    {
        var columns = Open("Partial");
        columns.SetColumnSettings(0, new UserGridColumnSettings { Width = 10, DisplayIndex = 1, IsVisible = false });
        var displayIndexKey = Registry.Values.Keys.Single(k => k.Key.EndsWith(@"\Partial\0") && k.Value == "displayIndex");
        // Removing one stored value leaves column 0 only partly stored.
        Registry.Values.Remove(displayIndexKey);

        var settings = columns.GetColumnSettings(0);

        // All defaults come back, not the stored width 10 or visibility False, so a partly stored
        // column drops every stored value.
        Assert.Equal("200/0/True", Describe(settings));
        // The fallback is a separate object from the one GetDefaultSettings returns.
        Assert.NotSame(columns.GetDefaultSettings(0), settings);
    }

    [Fact]
    public void UpdateChangesOneValueAndRestoreDefaultWritesTheDefaultsBack()
    {
        var columns = Open("Update");

        columns.UpdateColumnSettings(0, s => s.Width = 333);
        // Only the width changes, and the rest keep their defaults.
        Assert.Equal("333/0/True", Describe(Open("Update").GetColumnSettings(0)));

        columns.RestoreDefault();
        // The defaults are written back to the registry, so a fresh collection reads 200 again.
        Assert.Equal("200/0/True", Describe(Open("Update").GetColumnSettings(0)));
    }

    [Fact]
    public void ANullValueIsRefusedBeforeItIsWritten()
    {
        var storage = new KisUserRegistryStorageDecorator();

        // The guard throws on null.
        Assert.Throws<GuardArgumentNullException>(() => storage.SetValue(@"\Refused\value", null));
        // Nothing is left under the refused path.
        Assert.DoesNotContain(Registry.Values.Keys, k => k.Key.EndsWith("Refused"));
    }
}
