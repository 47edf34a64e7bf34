/*
 * Selects which window events pause and restart the auto-close timer.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.AttachedBehaviors;

public enum AutoCloseType
{
	LostFocus,
	MouseLeave,
	Both
}
