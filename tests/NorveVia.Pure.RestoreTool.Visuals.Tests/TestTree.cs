/*
 * Supplies an in-memory tree for the tree-model tests. Node holds a name, a size and an observable
 * child list, and NodeTreeModel exposes Node roots through ITreeModel. Names turns any sequence
 * into a comma-joined string of names for compact assertions. LazyNode holds back its children
 * until LoadChildren is called.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;

namespace NorveVia.Pure.RestoreTool.Visuals.Tests;

/// <summary>A named node whose children are an observable collection.</summary>
public class Node
{
    public Node(string name, params Node[] children)
    {
        Name = name;
        Children = new ObservableCollection<Node>(children);
    }

    public string Name { get; }

    public long Size { get; set; }

    public ObservableCollection<Node> Children { get; }

    public override string ToString() => Name;
}

/// <summary>A node that loads its children only when asked to.</summary>
public sealed class LazyNode : Node, ILazyTreeItem
{
    private readonly Node[] _pending;

    public LazyNode(string name, params Node[] pending) : base(name)
    {
        _pending = pending;
    }

    /// <summary>
    /// Handlers are discarded, so this node never notifies property changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

    public bool HasChildren => true;

    public int Loads { get; private set; }

    public void LoadChildren()
    {
        Loads++;
        // Children are added only while the list is empty, so repeated loads raise the count
        // without duplicating children.
        if (Children.Count == 0)
        {
            foreach (var child in _pending)
            {
                Children.Add(child);
            }
        }
    }
}

public sealed class NodeTreeModel : ITreeModel
{
    public NodeTreeModel(params Node[] roots)
    {
        Roots = new ObservableCollection<Node>(roots);
    }

    public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

    public ObservableCollection<Node> Roots { get; }

    IEnumerable ITreeModel.Roots => Roots;

    /// <summary>
    /// Casts the parent, so a parent that is not a Node throws InvalidCastException.
    /// </summary>
    public IEnumerable GetChildren(object parent) => ((Node)parent).Children;

    /// <summary>A ─ (A1 ─ A1a), A2; B.</summary>
    public static NodeTreeModel Sample() =>
        new(new Node("A", new Node("A1", new Node("A1a")), new Node("A2")), new Node("B"));

    /// <summary>
    /// Single throws when no node, or more than one, has the name.
    /// </summary>
    public Node Find(string name) => this.ToEnumerableAtDepthFirst<Node>().Single(n => n.Name == name);
}

public static class Names
{
    public static string Of(IEnumerable items) => string.Join(",", items.Cast<object>());
}
