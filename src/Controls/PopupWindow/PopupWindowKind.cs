/*
 * Lists popup window kinds; None is the first member and so the default.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.PopupWindow;

public enum PopupWindowKind
{
	None,
	Alert,
	Balloon,
	UiCustomNotification,
}
