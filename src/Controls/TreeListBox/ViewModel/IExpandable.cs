using System.ComponentModel;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;

/**
* Здесь компонуются свойства, обеспечивающие
* сворачивание/разворачивание узлов дерева.
*/
public interface IExpandable : INotifyPropertyChanged
{
	/// <summary>
	/// Change notification lets the tree view follow expansion made in code.
	/// </summary>
	bool IsExpanded { get; set; }
}
