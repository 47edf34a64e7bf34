// Stand-in for the maker's framework: folds a burst of updates into one call of the action,
// made on the UI dispatcher once the interval has passed without a new update.
using System;
using System.Windows.Threading;

namespace NorveVia.UI.Core.Threading
{
    public class UiEventThrottle
    {
        private readonly DispatcherTimer _timer;

        public UiEventThrottle(Action action, TimeSpan interval)
        {
            _timer = new DispatcherTimer { Interval = interval };
            _timer.Tick += (_, _) =>
            {
                _timer.Stop();
                action();
            };
        }

        /// <summary>Starts the wait anew.</summary>
        public void Update()
        {
            _timer.Stop();
            _timer.Start();
        }
    }
}
