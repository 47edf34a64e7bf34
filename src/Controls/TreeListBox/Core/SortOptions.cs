/*
 * Current sort state: the sorted column, its mapper, the property name and the direction, held as
 * plain settable properties.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core {
  public sealed class SortOptions {
    public GridViewColumn GridViewColumn { get; set; }

    public SortDescriptionMapper SortDescriptionMapper { get; set; }

    public string SortPropertyName { get; set; }

    public ListSortDirection ListSortDirection { get; set; }
  }
}
