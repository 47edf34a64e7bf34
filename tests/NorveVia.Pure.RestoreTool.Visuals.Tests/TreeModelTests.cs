/*
 * Checks the tree-model operations against the sample tree A(A1(A1a), A2), B. It covers pre-order
 * flattening, Select projections, reshaping with Concat, ShiftUp, ShiftDown and SetRoots, path
 * search, depth- and breadth-first walks, sums, and a projection that reports only adds and
 * removes. Several tests change the source collections after building a view and assert that the
 * view follows.
 */
using System.Collections.Specialized;
using System.Linq;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;
using NorveVia.UI.Core.Collections;
using Xunit;

namespace NorveVia.Pure.RestoreTool.Visuals.Tests;

public class TreeModelTests
{
    [Fact]
    public void FlattenListsEveryNodeInPreOrderAndFollowsAddsRemovesAndResets()
    {
        var tree = NodeTreeModel.Sample();
        var flat = tree.Flatten<Node>();
        Assert.Equal("A,A1,A1a,A2,B", Names.Of(flat));

        var a1 = tree.Find("A1");
        a1.Children.Add(new Node("A1b", new Node("A1b-x")));
        // Adding A1b with its own child under A1 places both right after A1a, the last entry of
        // A1's existing subtree.
        Assert.Equal("A,A1,A1a,A1b,A1b-x,A2,B", Names.Of(flat));

        tree.Find("A").Children.Remove(a1);
        // Removing A1 drops its whole subtree, four entries, not only A1 itself.
        Assert.Equal("A,A2,B", Names.Of(flat));

        tree.Roots.Insert(0, new Node("Z"));
        Assert.Equal("Z,A,A2,B", Names.Of(flat));

        tree.Roots.Clear();
        Assert.Empty(flat);
    }

    [Fact]
    public void FlattenRaisesChangesAtTheFlatIndex()
    {
        var tree = NodeTreeModel.Sample();
        var flat = tree.Flatten<Node>();
        NotifyCollectionChangedEventArgs raised = null;
        flat.CollectionChanged += (_, e) => raised = e;

        tree.Find("A2").Children.Add(new Node("A2a"));

        Assert.Equal(NotifyCollectionChangedAction.Add, raised.Action);
        // In A,A1,A1a,A2 the parent A2 sits at index 3, so its new child arrives at flat index 4.
        Assert.Equal(4, raised.NewStartingIndex);
        Assert.Equal("A,A1,A1a,A2,A2a,B", Names.Of(flat));
    }

    [Fact]
    public void SelectProjectsEveryNodeAndFollowsTheSource()
    {
        var tree = NodeTreeModel.Sample();
        var names = tree.Select<Node, string>(n => n.Name.ToLowerInvariant());
        Assert.Equal("a,b", Names.Of(names.Roots));
        Assert.Equal("a,a1,a1a,a2,b", Names.Of(names.ToEnumerableAtDepthFirst<string>()));

        tree.Roots.Add(new Node("C"));
        Assert.Equal("a,b,c", Names.Of(names.Roots));
    }

    [Fact]
    public void ASelectProjectionIsFilledAgainWhenItsSourceResetsWithItems()
    {
        var source = new BulkObservableCollection<Node> { new Node("A"), new Node("B") };
        var names = new CollectionSelectProjection<Node, string>(source, n => n.Name);

        // Reset with a new item list must refill the projection, not just clear it; the RemoveAt
        // that follows shows the projection still lines up with the source by index.
        source.Reset(new[] { new Node("C"), new Node("D"), new Node("E") });
        Assert.Equal("C,D,E", Names.Of(names));

        source.RemoveAt(1);
        Assert.Equal("C,E", Names.Of(names));
    }

    [Fact]
    public void ConcatShiftUpShiftDownAndSetRootsReshapeTheRoots()
    {
        var tree = NodeTreeModel.Sample();
        var other = new NodeTreeModel(new Node("X", new Node("X1")));

        var both = tree.Concat(other);
        Assert.Equal("A,B,X", Names.Of(both.Roots));
        Assert.Equal("X1", Names.Of(both.GetChildren(other.Roots[0])));

        var shiftedUp = tree.ShiftUp();
        // ShiftUp makes the children of the old roots into roots: A gives A1,A2 and childless B
        // gives none.
        Assert.Equal("A1,A2", Names.Of(shiftedUp.Roots));
        tree.Find("B").Children.Add(new Node("B1"));
        // Adding to B's children shows up at once in the shifted roots.
        Assert.Equal("A1,A2,B1", Names.Of(shiftedUp.Roots));

        var top = new Node("Top");
        // The shifted model has one root, from the wrapped top node, with the old roots A,B
        // beneath it.
        var shiftedDown = tree.ShiftDown(new NodeNotifier(top));
        var root = shiftedDown.Roots.Cast<object>().Single();
        Assert.Equal("A,B", Names.Of(shiftedDown.GetChildren(root)));

        var rooted = tree.SetRoots(new[] { tree.Find("A1") });
        Assert.Equal("A1,A1a", Names.Of(rooted.ToEnumerableAtDepthFirst<Node>()));
    }

    [Fact]
    public void ShiftUpFollowsMovesReplacesAndClearsOfAChildCollection()
    {
        var tree = NodeTreeModel.Sample();
        var shiftedUp = tree.ShiftUp();
        var children = tree.Find("A").Children;
        tree.Find("B").Children.Add(new Node("B1"));

        children.Move(0, 1);
        children[0] = new Node("A9");
        // Move(0,1) turns A's children into A2,A1, and replacing index 0 swaps A2 for A9, giving
        // A9,A1 ahead of B's child B1.
        Assert.Equal("A9,A1,B1", Names.Of(shiftedUp.Roots));

        children.Clear();
        Assert.Equal("B1", Names.Of(shiftedUp.Roots));
    }

    [Fact]
    public void SearchFindsThePathToANodeAndNothingForAStranger()
    {
        var tree = NodeTreeModel.Sample();
        var a1a = tree.Find("A1a");

        Assert.Equal("A,A1,A1a", Names.Of(tree.GetPathFromRootTo(a1a)));
        Assert.Equal("A1a,A1,A", Names.Of(tree.GetPathToRootFrom(a1a)));
        // Walking depth-first, A and A1 do not end in lowercase a, so A1a is the first match.
        Assert.Same(a1a, tree.FirstOrDefault<Node>(n => n.Name.EndsWith("a")));
        Assert.Null(tree.FirstOrDefault<Node>(n => n.Name == "none"));

        // A new Node named A1a is a distinct object, since Node keeps reference equality, and the
        // search reports false with an empty, not null, path.
        Assert.False(tree.Search(new Node("A1a"), out var path));
        Assert.Empty(path);
    }

    [Fact]
    public void WalksVisitDepthAndBreadthFirstAndSumAddsEveryNode()
    {
        var tree = NodeTreeModel.Sample();
        foreach (var node in tree.ToEnumerableAtDepthFirst<Node>())
        {
            node.Size = node.Name.Length;
        }

        Assert.Equal("A,A1,A1a,A2,B", Names.Of(tree.ToEnumerableAtDepthFirst<Node>()));
        Assert.Equal("A,B,A1,A2,A1a", Names.Of(tree.ToEnumerableAtBreadthFirst<Node>()));
        // Sizes are name lengths (A 1, A1 2, A1a 3, A2 2, B 1), summing to 9 through both the long
        // and the double overload.
        Assert.Equal(9L, tree.Sum<Node>(n => n.Size));
        Assert.Equal(9.0, tree.Sum<Node>(n => (double)n.Size));
    }

    [Fact]
    public void AddRemoveOnlyProjectionTurnsMovesAndResetsIntoRemovesAndAdds()
    {
        var tree = NodeTreeModel.Sample();
        var projection = new TreeModelProjectionWithAddRemoveNotificationsOnly(tree);
        var actions = new System.Collections.Generic.List<NotifyCollectionChangedAction>();
        ((INotifyCollectionChanged)projection.Roots).CollectionChanged += (_, e) => actions.Add(e.Action);

        tree.Roots.Add(new Node("C"));
        tree.Roots.Move(0, 2);
        // C is appended, then A moves from index 0 to 2, giving B,C,A.
        Assert.Equal("B,C,A", Names.Of(projection.Roots));

        tree.Roots.RemoveAt(0);
        tree.Roots.Clear();
        Assert.Empty(projection.Roots);
        // The projection must have mirrored the move and the clear using removes and adds alone.
        Assert.DoesNotContain(NotifyCollectionChangedAction.Move, actions);
        Assert.DoesNotContain(NotifyCollectionChangedAction.Reset, actions);

        projection.DetachFromSourceTreeModel();
        tree.Roots.Add(new Node("D"));
        Assert.Empty(projection.Roots);
    }

    /// <summary>
    /// Wraps a Node as the INotifyPropertyChanged that ShiftDown takes; handlers are discarded, so
    /// it never raises.
    /// </summary>
    private sealed class NodeNotifier : System.ComponentModel.INotifyPropertyChanged
    {
        public NodeNotifier(Node node) => Node = node;

        public Node Node { get; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged { add { } remove { } }
    }
}
