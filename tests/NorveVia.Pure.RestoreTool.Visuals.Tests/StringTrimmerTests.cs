/*
 * Exercises StringTrimmer.Trim with a measure where width equals character count, so each expected
 * result can be checked by counting characters. Local paths, UNC shares, URLs, descriptions with a
 * double slash and plain text each keep a recognisable head and tail around an ellipsis.
 */
using NorveVia.Pure.RestoreTool.Visuals.Controls.PathTextBlock;
using Xunit;

namespace NorveVia.Pure.RestoreTool.Visuals.Tests;

public class StringTrimmerTests
{
    /// <summary>One width unit per character.</summary>
    private static double Width(string text) => text.Length;

    private static string Trim(string text, double width)
    {
        var trimmed = StringTrimmer.Trim(text, width, Width);
        // Because one character measures one unit, the result's length must not exceed the
        // requested width; the message shows the trimmed text when it does.
        Assert.True(trimmed.Length <= width, trimmed);
        Assert.Contains("...", trimmed);
        return trimmed;
    }

    [Fact]
    public void TextThatFitsIsReturnedAsItIs()
    {
        // Fitting text comes back unchanged, spaces included, and null input gives null.
        Assert.Equal(" short ", StringTrimmer.Trim(" short ", 10, Width));
        Assert.Null(StringTrimmer.Trim(null, 10, Width));
    }

    [Fact]
    public void ALocalPathKeepsItsRootAndLastSegment()
    {
        var trimmed = Trim(@"C:\Users\Public\Documents\Reports\final.docx", 30);

        Assert.StartsWith(@"C:\", trimmed);
        Assert.EndsWith(@"final.docx", trimmed);
    }

    [Fact]
    public void ALocalPathKeepsRepeatedFolderNamesInItsMiddle()
    {
        var trimmed = Trim(@"C:\data\x\data\x\report.txt", 26);

        // The 27-character path must lose one unit: the ellipsis stands in for the four characters
        // x\da after C:\data\, leaving exactly 26.
        Assert.Equal(@"C:\data\...ta\x\report.txt", trimmed);
    }

    [Fact]
    public void AUncPathKeepsItsServer()
    {
        var trimmed = Trim(@"\\server\share\projects\2026\plan.txt", 28);

        Assert.StartsWith(@"\\server\", trimmed);
        Assert.EndsWith("plan.txt", trimmed);
    }

    [Fact]
    public void AUrlKeepsItsSchemeAndHost()
    {
        var trimmed = Trim("https://example.com/a/very/long/path/index.html", 34);

        Assert.StartsWith("https://example.com/", trimmed);
    }

    [Fact]
    public void AnEmailThreatDescriptionKeepsItsPartAfterTheDoubleSlash()
    {
        const string text = "From: ann@example.com Subject: Invoice for March Time: 10:42 //Trojan.Win32.Agent";

        var trimmed = Trim(text, 50);

        Assert.EndsWith("//Trojan.Win32.Agent", trimmed);
        Assert.StartsWith("From:", trimmed);
    }

    [Fact]
    public void PlainTextIsCutInTheMiddle()
    {
        var trimmed = Trim("The quick brown fox jumps over the lazy dog", 20);

        Assert.StartsWith("The quick", trimmed);
        Assert.EndsWith("lazy dog", trimmed);
    }

    [Fact]
    public void AWidthBelowTheEllipsisGivesAnEmptyString()
    {
        // Width 3 equals the ellipsis itself, leaving no room for text; the result is empty, not
        // the ellipsis alone.
        Assert.Equal(string.Empty, StringTrimmer.Trim("some long text", 3, Width));
    }
}
