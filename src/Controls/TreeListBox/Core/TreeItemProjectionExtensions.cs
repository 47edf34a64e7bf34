/*
 * Extension methods that drive a TreeItemProjection by setting IsExpanded on its wrappers, which
 * makes the projection add or drop children as a side effect. Recursive expand and collapse walk
 * only expandable items, and CollapseMode presets pick an initial expansion. Expanded state can be
 * captured into a dictionary keyed by value identity and reapplied to the same or another
 * projection, with CollapseMode as the fallback for values that have no stored state.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using NorveVia.UI.Core;
    using NorveVia.UI.Framework.Exceptions;
    using NorveVia.UI.Framework.Guards;
    using ViewModel;

    public static class TreeItemProjectionExtensions
    {
        public static void ExpandAll(this TreeItemProjection treeItemProjection)
        {
            Guard.ArgumentIsNotNull(treeItemProjection);

            ExpandAll(treeItemProjection, treeItemProjection.Roots);
        }

        public static void CollapseAll(this TreeItemProjection treeItemProjection)
        {
            Guard.ArgumentIsNotNull(treeItemProjection);

            CollapseAll(treeItemProjection, treeItemProjection.Roots);
        }

        public static void ExpandAll(this TreeItemProjection treeItemProjection, IEnumerable treeItems)
        {
            Guard.ArgumentIsNotNull(treeItemProjection);
            Guard.ArgumentIsNotNull(treeItems);

            foreach (var treeItem in treeItems.Cast<TreeItem>())
                ExpandAll(treeItemProjection, treeItem);
        }

        public static void CollapseAll(this TreeItemProjection treeItemProjection, IEnumerable treeItems)
        {
            Guard.ArgumentIsNotNull(treeItemProjection);
            Guard.ArgumentIsNotNull(treeItems);

            foreach (var treeItem in treeItems.Cast<TreeItem>())
                CollapseAll(treeItemProjection, treeItem);
        }

        public static void ExpandAll(this TreeItemProjection treeItemProjection, TreeItem treeItem)
        {
            Guard.ArgumentIsNotNull(treeItemProjection);
            Guard.ArgumentIsNotNull(treeItem);

            if (!treeItem.IsExpandable)
                return;

            // Expanding first is required: the projection creates the children only on expansion,
            // so GetChildren would otherwise be empty. Non-expandable items end the recursion.
            treeItem.IsExpanded = true;
            ExpandAll(treeItemProjection, treeItemProjection.GetChildren(treeItem));
        }

        public static void CollapseAll(this TreeItemProjection treeItemProjection, TreeItem treeItem)
        {
            Guard.ArgumentIsNotNull(treeItemProjection);
            Guard.ArgumentIsNotNull(treeItem);

            if (!treeItem.IsExpandable)
                return;

            // Children are collapsed before the item itself, because collapsing the item empties
            // its child list and the recursion would then reach nothing.
            CollapseAll(treeItemProjection, treeItemProjection.GetChildren(treeItem));
            treeItem.IsExpanded = false;
        }

        public static void ApplyCollapseMode(this TreeItemProjection treeItemProjection, CollapseMode collapseMode)
        {
            Guard.ArgumentIsNotNull(treeItemProjection);

            // None and AllCollapsed change nothing; AllExpanded expands the whole tree, and
            // OnlyFirstExpanded sets IsExpanded on every root item but nothing deeper. Any other
            // value throws UnexpectedValueException.
            switch (collapseMode)
            {
                case CollapseMode.None:
                    break;

                case CollapseMode.AllExpanded:
                    treeItemProjection.ExpandAll();
                    break;

                case CollapseMode.AllCollapsed:
                    break;

                case CollapseMode.OnlyFirstExpanded:
                    foreach (TreeItem treeItem in treeItemProjection.Roots)
                        treeItem.IsExpanded = true;
                    break;

                default:
                    throw new UnexpectedValueException(collapseMode);
            }
        }

        public static IDictionary<object, bool> GetExpandedState(this TreeItemProjection treeItemProjection)
        {
            // Keys compare by reference, so the result later matches only the same value
            // instances; a value appearing twice throws during ToDictionary.
            return treeItemProjection.ToEnumerableAtBreadthFirst<TreeItem>().ToDictionary(treeItem => treeItem.Value, treeItem => treeItem.IsExpanded, new IdentityEqualityComparer());
        }

        public static void ApplyExpandedState(this TreeItemProjection treeItemProjection, IDictionary<object, bool> expandedStateDictionary, CollapseMode collapseMode)
        {
            // A stored state always wins, and otherwise the mode decides. None and AllCollapsed
            // leave the item unchanged, while OnlyFirstExpanded expands level 0 items and
            // collapses deeper ones, so an unrecorded item at Level 2 is set to false.
            foreach (var treeItem in treeItemProjection.ToEnumerableAtBreadthFirst<TreeItem>())
            {
                if (expandedStateDictionary.TryGetValue(treeItem.Value, out var isExpanded))
                {
                    treeItem.IsExpanded = isExpanded;
                    continue;
                }

                switch (collapseMode)
                {
                    case CollapseMode.None:
                        break;

                    case CollapseMode.AllExpanded:
                        treeItem.IsExpanded = true;
                        break;

                    case CollapseMode.AllCollapsed:
                        break;

                    case CollapseMode.OnlyFirstExpanded:
                        treeItem.IsExpanded = treeItem.Level == 0;
                        break;

                    default:
                        throw new UnexpectedValueException(collapseMode);
                }
            }
        }

        public static void ReplicateExpandedState(this TreeItemProjection treeItemProjection, TreeItemProjection targetTreeItemProjection, CollapseMode collapseMode)
        {
            Guard.ArgumentIsNotNull(treeItemProjection);
            Guard.ArgumentIsNotNull(targetTreeItemProjection);

            // Captures the source's states the same way GetExpandedState does, then applies them
            // to the target by value identity, so only items wrapping the same object instances
            // are matched.
            var expandedState = treeItemProjection.ToEnumerableAtBreadthFirst<TreeItem>().ToDictionary(treeItem => treeItem.Value, treeItem => treeItem.IsExpanded, new IdentityEqualityComparer());

            foreach (var treeItem in targetTreeItemProjection.ToEnumerableAtBreadthFirst<TreeItem>())
            {
                if (expandedState.TryGetValue(treeItem.Value, out var isExpanded))
                {
                    treeItem.IsExpanded = isExpanded;
                    continue;
                }

                switch (collapseMode)
                {
                    case CollapseMode.None:
                        break;

                    case CollapseMode.AllExpanded:
                        treeItem.IsExpanded = true;
                        break;

                    case CollapseMode.AllCollapsed:
                        break;

                    case CollapseMode.OnlyFirstExpanded:
                        treeItem.IsExpanded = treeItem.Level == 0;
                        break;

                    default:
                        throw new UnexpectedValueException(collapseMode);
                }
            }
        }
    }
}
