using System.ComponentModel;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;

/**
* Provides an abstraction to support lazy loading of child nodes.
* Lazy loading of a tree may be useful if the tree has a lot of nodes and/or if
* tree traversal is expensive.
*/
public interface ILazyTreeItem : INotifyPropertyChanged
{
	/// <summary>
	/// Can be true before LoadChildren, so an expander shows for unloaded nodes.
	/// </summary>
	bool HasChildren { get; }

	/**
	* Comands the item to load its children.
	* Typically, called before trying to expand the item.
	*/
	void LoadChildren();
}
