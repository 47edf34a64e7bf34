/*
 * Contract for an object that accepts a dropped item; it is contravariant in T.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.AttachedBehaviors;

public interface IDropTarget<in T>
{
	void Drop(T draggable);
}
