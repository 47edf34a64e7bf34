/*
 * Lists two horizontal placements for an icon: Left and Right.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.AttachedBehaviors;

public enum IconLocation
{
	Left,
	Right
}
