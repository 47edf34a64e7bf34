/*
 * Sample data for the example window: a file tree that FileTreeModel hands to the TreeListBox,
 * plus an email field that feeds a completion provider. Folders expand, take dropped files, and
 * report their Size as the sum of their children. A change to a folder's children raises Size on
 * that folder and on each folder above it through Parent. Files join a folder only through Add,
 * which sets Parent before inserting, so that upward walk can reach every ancestor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using NorveVia.Pure.RestoreTool.Visuals.Controls.AutoCompleteTextBox;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.AttachedBehaviors;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;

namespace NorveVia.Pure.RestoreTool.Visuals.Example;

public class FileItem
{
    public FileItem(string name, long size, DateTime modified)
    {
        Name = name;
        Size = size;
        Modified = modified;
    }

    public string Name { get; }

    public virtual long Size { get; }

    public DateTime Modified { get; }

    public Folder Parent { get; set; }
}

/// <summary>A folder expands in the tree, and files dropped on it move into it.</summary>
public sealed class Folder : FileItem, IExpandable, IDropTarget<List<object>>
{
    private bool _isExpanded;

    public Folder(string name, DateTime modified, params FileItem[] children) : base(name, 0, modified)
    {
        // Size is the sum of the children: a change of children changes it here and in every folder above.
        Children.CollectionChanged += (_, _) =>
        {
            // Walks from this folder up the Parent chain, because every ancestor's sum includes
            // this one; adding a file to Scans raises Size on Scans and then on Documents.
            for (var folder = this; folder != null; folder = folder.Parent)
            {
                folder.PropertyChanged?.Invoke(folder, new PropertyChangedEventArgs(nameof(Size)));
            }
        };
        // The handler is attached before the children are added, and Add sets each child's Parent.
        foreach (var child in children)
        {
            Add(child);
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public ObservableCollection<FileItem> Children { get; } = new();

    /// <summary>
    /// Recomputed on every read, and 0 for an empty folder; Pictures gives 5_812_004 + 734_310 =
    /// 6_546_314.
    /// </summary>
    public override long Size => Children.Sum(child => child.Size);

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            _isExpanded = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
        }
    }

    public void Add(FileItem item)
    {
        item.Parent = this;
        Children.Add(item);
    }

    public void Drop(List<object> draggable)
    {
        // Skips the folder itself and files already inside it, so dropping a file back onto its
        // own folder changes nothing.
        foreach (var file in draggable.OfType<FileItem>().Where(file => file != this && file.Parent != this))
        {
            // The file leaves its old folder before Add sets the new Parent, so it is never listed
            // in two folders.
            file.Parent?.Children.Remove(file);
            Add(file);
        }
    }
}

/// <summary>The tree the TreeListBox shows: folders hold their children.</summary>
public sealed class FileTreeModel : ITreeModel
{
    public FileTreeModel(params FileItem[] roots)
    {
        Roots = new ObservableCollection<FileItem>(roots);
    }

    /// <summary>
    /// Handlers are accepted and never called.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

    public IEnumerable Roots { get; }

    /// <summary>
    /// A plain file has no children, so it gets an empty array rather than null.
    /// </summary>
    public IEnumerable GetChildren(object parent) => parent is Folder folder ? folder.Children : Array.Empty<FileItem>();
}

public sealed class ExampleViewModel
{
    private string _email = string.Empty;

    public FileTreeModel Tree { get; } = new(
        new Folder("Documents", new DateTime(2026, 3, 1),
            new FileItem("report.docx", 48_213, new DateTime(2026, 2, 27)),
            new FileItem("budget.xlsx", 1_204_771, new DateTime(2026, 1, 15)),
            new Folder("Scans", new DateTime(2026, 2, 2),
                new FileItem("passport.pdf", 3_500_112, new DateTime(2025, 11, 9)))),
        new Folder("Pictures", new DateTime(2026, 4, 10),
            new FileItem("holiday.jpg", 5_812_004, new DateTime(2025, 8, 19)),
            new FileItem("cat.png", 734_310, new DateTime(2026, 4, 10))),
        new FileItem("notes.txt", 912, new DateTime(2026, 5, 5)));

    public EmailCompletionProvider Emails { get; } = new();

    public string Email
    {
        get => _email;
        set
        {
            _email = value;
            // Each new text is passed to the provider, which refreshes its completions from it.
            Emails.UpdateCompletions(value);
        }
    }

    public string LongPath => @"C:\Users\Public\Documents\Projects\Restore\Backups\2026\December\Weekly\report-final.docx";
}
