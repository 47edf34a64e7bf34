// Stand-in for the maker's framework: queues work on the UI dispatcher.
using System;
using System.Windows;
using System.Windows.Threading;

namespace NorveVia.UI.Framework.Threading.Executing
{
    public static class Executers
    {
        public static void InUiAsync(Action action) => InUiAsync(action, DispatcherPriority.Normal);

        public static void InUiAsync(Action action, DispatcherPriority priority)
        {
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(action, priority);
        }
    }
}
