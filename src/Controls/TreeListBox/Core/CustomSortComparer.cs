/*
 * Compares two items by handing them to the given SortOptions, which decides both the order and
 * the direction.
 */
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;
using NorveVia.UI.Framework.Guards;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core
{
    public sealed class CustomSortComparer : IContextDependentComparer<SortOptions>
    {
        public int Compare(SortOptions sortOptions, object x, object y)
        {
            // Both items go through the null guard before the sort options see them.
            Guard.ArgumentIsNotNull(x);
            Guard.ArgumentIsNotNull(y);

            return sortOptions.DirectionDependentCompare(x, y);
        }
    }
}
