/*
 * Routed commands for expanding and collapsing all items, plus delegate commands that call
 * ExpandAll or CollapseAll on the TreeListBox passed as their parameter.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core
{
    using System.Windows.Input;
    using NorveVia.UI.Framework.Mvvm;

    public static class TreeListBoxCommands
    {
        public static RoutedCommand ExpandAll = new RoutedCommand();
        public static RoutedCommand CollapseAll = new RoutedCommand();

        public static DelegateCommand<TreeListBox> ExpandAllOnCurrent = new DelegateCommand<TreeListBox>(o => o.ExpandAll());
        public static DelegateCommand<TreeListBox> CollapseAllOnCurrent = new DelegateCommand<TreeListBox>(o => o.CollapseAll());
    }
}
