/*
 * Lists window frame button kinds; None is the first member and so the default.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.WindowFrame;

public enum WindowFrameButtonType
{
	None,

	Close,

	Help,

	Minimize,

	Maximize,

	Drop,
}
