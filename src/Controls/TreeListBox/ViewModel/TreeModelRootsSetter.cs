/*
 * Presents a given, fixed set of roots in place of the source model's roots, while GetChildren
 * forwards every node, including those roots, to the source model.
 */
using System.Collections;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Mvvm;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel
{
    public sealed class TreeModelRootsSetter : BaseViewModel, ITreeModel
    {
        public TreeModelRootsSetter(ITreeModel treeModel, IEnumerable roots )
        {
            Guard.ArgumentIsNotNull(treeModel, "treeModel");
            Guard.ArgumentIsNotNull(roots, "roots");
            _treeModel = treeModel;
            _roots = roots;
        }

        public IEnumerable Roots
        {
            get
            {
                Guard.ArgumentIsNotNull(_roots, "_roots");
                return _roots;
            }
        }

        /// <summary>
        /// Every lookup, including one for a supplied root, goes to the source model, so its answer
        /// decides that node's children.
        /// </summary>
        public IEnumerable GetChildren(object parent)
        {
            Guard.ArgumentIsNotNull(parent, "parent");
            var children = _treeModel.GetChildren(parent);
            Guard.ArgumentIsNotNull(children, "children");
            return children;
        }

        private readonly ITreeModel _treeModel;
        private readonly IEnumerable _roots;
    }
}
