using System.Linq;
using NorveVia.Pure.RestoreTool.Visuals.Controls.AutoCompleteTextBox;
using Xunit;

namespace NorveVia.Pure.RestoreTool.Visuals.Tests;

public class EmailCompletionTests
{
    [Fact]
    public void ALocalPartGetsEveryDomainAndTheJoinedTextIsTheFullAddress()
    {
        var provider = new EmailCompletionProvider();

        provider.UpdateCompletions("ann");

        // Input with no "@" gets one completion for each known domain, and there are five.
        Assert.Equal(5, provider.AutoCompletions.Count);
        var gmail = provider.AutoCompletions.Single(c => c.Domain == "@gmail.com");
        // Input is the typed text, Suggestion is the part to append, and ToString joins the two.
        Assert.Equal("ann", gmail.Input);
        Assert.Equal("@gmail.com", gmail.Suggestion);
        Assert.Equal("ann@gmail.com", gmail.ToString());
    }

    [Fact]
    public void ATypedDomainPrefixNarrowsTheListAndSuggestsTheRest()
    {
        var provider = new EmailCompletionProvider();
        provider.UpdateCompletions("ann");

        // This call replaces the list rather than adding to it.
        provider.UpdateCompletions("ann@o");

        var outlook = Assert.Single(provider.AutoCompletions);
        // Only the rest of the domain after the typed "@o" is suggested.
        Assert.Equal("utlook.com", outlook.Suggestion);
        Assert.Equal("ann@outlook.com", outlook.ToString());
    }

    [Fact]
    public void ADomainTypedInAnotherCaseIsCompleted()
    {
        var provider = new EmailCompletionProvider();

        provider.UpdateCompletions("ann@G");

        var gmail = Assert.Single(provider.AutoCompletions);
        // Matching ignores case, so "G" matches "@gmail.com", and the suggestion is the rest of
        // the domain.
        Assert.Equal("mail.com", gmail.Suggestion);
    }

    [Fact]
    public void BlankInputClearsTheList()
    {
        var provider = new EmailCompletionProvider();
        provider.UpdateCompletions("ann");

        // Input of only whitespace counts as blank.
        provider.UpdateCompletions("  ");

        Assert.Empty(provider.AutoCompletions);
    }
}
