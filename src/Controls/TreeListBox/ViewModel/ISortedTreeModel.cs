/*
 * Tree model that can be re-sorted with SortOptions and that, as a projection, exposes its source
 * model and can detach from it.
 */
using System.ComponentModel;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;

public interface ISortedTreeModel : ITreeModel, INotifyPropertyChanged, ITreeModelProjection
{
	void Sort(SortOptions sortOptions);
}
