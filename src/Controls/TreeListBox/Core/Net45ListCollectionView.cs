/*
 * List collection view that can stop listening to change notifications from its source collection,
 * for sources that raise them.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Data;
using NorveVia.UI.Framework.Guards;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core {
  public class Net45ListCollectionView : ListCollectionView {
    public Net45ListCollectionView(IList list) : base(list) {
      Guard.ArgumentIsNotNull(list);
    }

    public virtual void DetachFromSourceCollection() {
      var notifyCollectionChanged = SourceCollection as INotifyCollectionChanged;
      if (notifyCollectionChanged != null) {
        notifyCollectionChanged.CollectionChanged -= OnCollectionChanged;
      }
    }
  }
}
