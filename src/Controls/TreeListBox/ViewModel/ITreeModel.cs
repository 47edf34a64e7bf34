/*
 * Tree data source giving the root items and the children of any item, with change notification.
 */
using System.Collections;
using System.ComponentModel;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;

public interface ITreeModel : INotifyPropertyChanged
{
	IEnumerable Roots { get; }

	IEnumerable GetChildren(object parent);
}
