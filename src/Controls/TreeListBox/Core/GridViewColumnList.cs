/*
 * Observable collection type for declaring grid view columns as a list.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core {
  public class GridViewColumnList : ObservableCollection<GridViewColumn> {
  }
}
