/*
 * Adds one level above a source tree model: the given object is the single root, its children are
 * the source model's roots, and every other node's children come from the source model.
 */
using System.Collections;
using System.ComponentModel;
using NorveVia.UI.Framework.Guards;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel
{
    public sealed class TreeModelShiftDown : EnumerableToTreeModelAdapter
    {
        public TreeModelShiftDown(ITreeModel treeModel, INotifyPropertyChanged treeModelRoot) : base(new[] { treeModelRoot })
        {
            Guard.ArgumentIsNotNull(treeModel, "treeModel");
            Guard.ArgumentIsNotNull(treeModelRoot, "treeModelRoot");
            _treeModel = treeModel;
            _treeModelRoot = treeModelRoot;
        }

        public override IEnumerable GetChildren(object parent)
        {
            Guard.ArgumentIsNotNull(parent, "parent");
            // Compared by reference, so only that exact root object is mapped to the source roots.
            var children = ReferenceEquals(parent, _treeModelRoot) ? _treeModel.Roots : _treeModel.GetChildren(parent);
            Guard.ArgumentIsNotNull(children, "children");
            return children;
        }

        private readonly ITreeModel _treeModel;
        private readonly INotifyPropertyChanged _treeModelRoot;
    }
}
