/*
 * Lists three placements for a notification's actions: right, left and bottom.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.Notification;

public enum ActionLocation
{
	Right,
	Left,
	Bottom,
}
