/*
 * Plain list of FilterSource objects that adds nothing to Collection.
 */
using System.Collections.ObjectModel;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core.Filter
{  
  public class FilterSourceCollection : Collection<FilterSource>
  {    
  }
}
