/*
 * Lists tree expand and collapse modes; None is the first member and so the default.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core;

public enum CollapseMode
{
	None,
	AllExpanded,
	AllCollapsed,
	OnlyFirstExpanded
}
