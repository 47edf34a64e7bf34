/*
 * Model built over a source tree model, which it exposes and can detach from.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;

public interface ITreeModelProjection
{
	ITreeModel SourceTreeModel { get; }

	void DetachFromSourceTreeModel();
}
