using System.Collections.Generic;
using System.Linq;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;
using Xunit;

namespace NorveVia.Pure.RestoreTool.Visuals.Tests;

/// <summary>
/// The rows a TreeListBox shows: the flattened projection, where collapsed items have no children.
/// </summary>
public class ExpandCollapseTests
{
    private static (NodeTreeModel Tree, TreeListBoxProjection Projection, TreeModelFlatProjection<TreeItem> Rows) Build()
    {
        // The sample has roots A and B. A holds A1, which holds A1a, and A2. B has no children.
        var tree = NodeTreeModel.Sample();
        var projection = new TreeListBoxProjection(tree, false);
        return (tree, projection, projection.Flatten<TreeItem>());
    }

    private static string Rows(IEnumerable<TreeItem> rows) => Names.Of(rows.Select(r => r.Value));

    private static TreeItem Row(IEnumerable<TreeItem> rows, string name) => rows.Single(r => ((Node)r.Value).Name == name);

    [Fact]
    public void ExpandingShowsChildRowsAndCollapsingHidesTheWholeSubtree()
    {
        var (_, _, rows) = Build();
        // Every item starts collapsed, so only the roots show.
        Assert.Equal("A,B", Rows(rows));

        Row(rows, "A").IsExpanded = true;
        Row(rows, "A1").IsExpanded = true;
        // Rows come in depth-first order, with children right after their parent.
        Assert.Equal("A,A1,A1a,A2,B", Rows(rows));
        // Level counts from 0 at a root, so A1a is at 2.
        Assert.Equal(2, Row(rows, "A1a").Level);
        // B has no children, so it cannot be expanded.
        Assert.False(Row(rows, "B").IsExpandable);

        Row(rows, "A").IsExpanded = false;
        // Collapsing A hides its whole subtree, A1a included.
        Assert.Equal("A,B", Rows(rows));
    }

    [Fact]
    public void ChildrenAddedToAnExpandedItemAppearAndToACollapsedOneDoNot()
    {
        var (tree, _, rows) = Build();
        Row(rows, "A").IsExpanded = true;

        tree.Find("A").Children.Add(new Node("A3"));
        tree.Find("A1").Children.Add(new Node("A1b"));

        // A3 shows because A is expanded. A1b does not, because A1 is collapsed.
        Assert.Equal("A,A1,A2,A3,B", Rows(rows));
    }

    [Fact]
    public void ALazyItemLoadsItsChildrenOnExpand()
    {
        var lazy = new LazyNode("L", new Node("L1"));
        var projection = new TreeListBoxProjection(new NodeTreeModel(lazy), false);
        var rows = projection.Flatten<TreeItem>();
        Assert.True(Row(rows, "L").IsExpandable);
        // A lazy item counts as expandable before its children are loaded.
        Assert.Equal(0, lazy.Loads);

        Row(rows, "L").IsExpanded = true;

        // Expanding it loads its children exactly once.
        Assert.Equal(1, lazy.Loads);
        Assert.Equal("L,L1", Rows(rows));
    }

    [Fact]
    public void EnsureAvailableOpensThePathToAValueButNotTheValue()
    {
        var (tree, projection, rows) = Build();

        // This expands A and A1, the ancestors, and leaves A1a itself collapsed.
        projection.EnsureAvailable(tree.Find("A1a"));

        Assert.Equal("A,A1,A1a,A2,B", Rows(rows));
        Assert.False(Row(rows, "A1a").IsExpanded);
        // A value that is not in the tree changes nothing, so there are still 5 rows.
        projection.EnsureAvailable(new Node("stranger"));
        Assert.Equal(5, rows.Count);
    }

    [Fact]
    public void ExpandAllAndCollapseAllActOnTheWholeTree()
    {
        var (_, projection, rows) = Build();

        projection.ExpandAll();
        Assert.Equal("A,A1,A1a,A2,B", Rows(rows));

        projection.CollapseAll();
        Assert.Equal("A,B", Rows(rows));
    }

    [Fact]
    public void ExpandedStateOfAReplacedProjectionIsKeptAndNewItemsFollowTheCollapseMode()
    {
        var (tree, old, _) = Build();
        old.EnsureAvailable(tree.Find("A1a"));
        // The state is taken before the old projection is detached.
        var state = old.GetExpandedStateDictionary();
        old.DetachFromSourceTreeModel();

        tree.Roots.Add(new Node("C", new Node("C1")));
        var replaced = new TreeListBoxProjection(tree, false);
        // A and A1 come back open from the state. C is not in it, so AllExpanded opens C and C1
        // shows.
        replaced.ApplyExpandedState(state, CollapseMode.AllExpanded);

        Assert.Equal("A,A1,A1a,A2,B,C,C1", Rows(replaced.Flatten<TreeItem>()));
    }

    [Fact]
    public void DetachingAProjectionLeavesTheCallersSortingSourceAttached()
    {
        var source = new SortingSource(NodeTreeModel.Sample());
        var projection = new TreeListBoxProjection(source, true);
        Assert.Equal("A,B", Rows(projection.Flatten<TreeItem>()));

        projection.DetachFromSourceTreeModel();

        // Detaching the projection leaves a sorted model passed in by the caller attached.
        Assert.False(source.IsDetached);
    }

    [Fact]
    public void CollapseModesSetTheInitialExpandState()
    {
        var tree = NodeTreeModel.Sample();
        var onlyFirst = new TreeItemProjection(tree);
        onlyFirst.ApplyCollapseMode(CollapseMode.OnlyFirstExpanded);
        // OnlyFirstExpanded opens A but not A1, so A1a stays hidden.
        Assert.Equal("A,A1,A2,B", Rows(onlyFirst.Flatten<TreeItem>()));

        var all = new TreeItemProjection(tree);
        all.ApplyCollapseMode(CollapseMode.AllExpanded);
        Assert.Equal("A,A1,A1a,A2,B", Rows(all.Flatten<TreeItem>()));

        var none = new TreeItemProjection(tree);
        none.ApplyCollapseMode(CollapseMode.AllCollapsed);
        Assert.Equal("A,B", Rows(none.Flatten<TreeItem>()));
    }

    [Fact]
    public void ApplyAndReplicateExpandedStateFallBackToTheCollapseModeForUnknownItems()
    {
        var tree = NodeTreeModel.Sample();
        var source = new TreeItemProjection(tree);
        source.ApplyCollapseMode(CollapseMode.AllExpanded);
        // After everything is expanded, A1 is collapsed by hand.
        Row(source.Flatten<TreeItem>(), "A1").IsExpanded = false;

        var replica = new TreeItemProjection(tree);
        source.ReplicateExpandedState(replica, CollapseMode.None);
        // The replica copies the source's states: A open and A1 closed.
        Assert.Equal("A,A1,A2,B", Rows(replica.Flatten<TreeItem>()));

        // This tree shares A and B with the source and adds a root C that the source does not
        // know.
        var larger = new TreeItemProjection(new NodeTreeModel(tree.Roots.Append(new Node("C", new Node("C1"))).ToArray()));
        source.ReplicateExpandedState(larger, CollapseMode.None);
        // C is unknown to the source, and mode None leaves it collapsed, so C1 is hidden.
        Assert.Equal("A,A1,A2,B,C", Rows(larger.Flatten<TreeItem>()));

        var applied = new TreeItemProjection(tree);
        applied.ApplyExpandedState(new Dictionary<object, bool>(), CollapseMode.OnlyFirstExpanded);
        // With an empty state, every item falls back to OnlyFirstExpanded.
        Assert.Equal("A,A1,A2,B", Rows(applied.Flatten<TreeItem>()));
    }

    /// <summary>A host's model that sorts by itself; it notes whether it was detached from its source.</summary>
    private sealed class SortingSource : ISortedTreeModel
    {
        public SortingSource(ITreeModel source) => SourceTreeModel = source;

        /// <summary>
        /// PropertyChanged is never raised.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged { add { } remove { } }

        public ITreeModel SourceTreeModel { get; }

        public bool IsDetached { get; private set; }

        public System.Collections.IEnumerable Roots => SourceTreeModel.Roots;

        public System.Collections.IEnumerable GetChildren(object parent) => SourceTreeModel.GetChildren(parent);

        /// <summary>
        /// Sort does nothing, so the rows keep the source's order.
        /// </summary>
        public void Sort(SortOptions sortOptions)
        {
        }

        public void DetachFromSourceTreeModel() => IsDetached = true;
    }
}
