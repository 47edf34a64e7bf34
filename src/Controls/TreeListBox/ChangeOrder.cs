/*
 * Delegate requesting a sort by a named property in a direction, returning a bool.
 */
using System.ComponentModel;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox;

public delegate bool ChangeOrder(ListSortDirection direction, string orderByProperty);
