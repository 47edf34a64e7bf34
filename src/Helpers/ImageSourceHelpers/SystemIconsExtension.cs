/*
 * XAML markup extension that yields an icon image from a library in the Windows system directory,
 * shell32.dll unless SystemLibrary is set. Extraction results are memoized for the whole process
 * per path, index and size flag. Each request receives a clone of the cached image.
 */
using NorveVia.UI.Core;
using NorveVia.UI.Core.Drawing;
using NorveVia.UI.Core.LongNameIO;
using NorveVia.UI.Framework.Guards;
using System;
using System.Windows.Media;
using System.Windows.Markup;

namespace NorveVia.Pure.RestoreTool.Visuals.Helpers.ImageSourceHelpers;

[MarkupExtensionReturnType(typeof(ImageSource))]
public sealed class SystemIconsExtension : MarkupExtension
{
    private const string DefaultSystemLibraryName = "shell32.dll";

    private static readonly Func<string, int, bool, ImageSource> CreateIcon = FuncMemoizer.Memoize<string, int, bool, ImageSource>(IconRetriever.ExtractIconFromFile);

    /// <summary>
    /// Markup that gives no index uses icon index 1.
    /// </summary>
    public SystemIconsExtension()
        : this(1)
    {
    }

    public SystemIconsExtension(int iconIndex)

    {
        SystemLibrary = DefaultSystemLibraryName;
        IsLarge = false;
        IconIndex = iconIndex;
    }

    public string SystemLibrary { get; set; }

    [ConstructorArgument("iconIndex")]
    public int IconIndex { get; set; }

    public bool IsLarge { get; set; }

    /// <inheritdoc />
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // The service provider is only checked, not used, because the icon does not depend on the
        // XAML context.
        Guard.ArgumentIsNotNull(serviceProvider);

        return ProvideValue();
    }

    public ImageSource ProvideValue()
    {
        string systemDir = Environment.SystemDirectory;
        string fileFullName = LongPath.Combine(systemDir, SystemLibrary);
        // negative icons index is used because index=1 corresponds ID=-1!?
        var icon = CreateIcon(fileFullName, -IconIndex, IsLarge);
        // The clone keeps the memoized image from being handed out directly. A null extraction
        // result passes through as null.
        return icon?.Clone();
    }
}
