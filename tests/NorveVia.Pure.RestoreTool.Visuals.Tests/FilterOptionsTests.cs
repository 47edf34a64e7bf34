/*
 * Checks that FilterOptions raises SearchTextChangedEvent only when SearchText actually changes,
 * by counting raises over two equal assignments, and that assigning null throws
 * GuardArgumentNullException.
 */
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core;
using NorveVia.UI.Framework.Guards;
using Xunit;

namespace NorveVia.Pure.RestoreTool.Visuals.Tests;

public class FilterOptionsTests
{
    [Fact]
    public void NewSearchTextRaisesItsEventOnceAndTheSameTextDoesNot()
    {
        var options = new FilterOptions();
        var raised = 0;
        options.SearchTextChangedEvent += (_, _) => raised++;

        options.SearchText = "abc";
        options.SearchText = "abc";

        Assert.Equal(1, raised);
        Assert.Throws<GuardArgumentNullException>(() => options.SearchText = null);
    }
}
