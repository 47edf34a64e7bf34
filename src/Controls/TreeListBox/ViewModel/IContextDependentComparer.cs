/*
 * Compares two objects with the help of a context object; it is contravariant in the context type.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;

public interface IContextDependentComparer<in T>
{
	int Compare(T context, object x, object y);
}
