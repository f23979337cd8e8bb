/*
 * Runs a subclass's Elapsed on a thread-pool timer at a fixed interval. Any exception is logged
 * and swallowed, so later ticks still run. The timer is created idle; Start arms it and Dispose
 * releases it.
 */
using LogManager;
using System;
using System.Threading;

namespace Workers
{
    public abstract class BaseWorker : IDisposable
    {
        private readonly string _name;
        private readonly TimeSpan _interval;
        private readonly Timer _timer;

        protected ILogger Logger { get; }

        protected BaseWorker(string name, TimeSpan interval, ILogger logger)
        {
            _name = name;
            _interval = interval;
            Logger = logger;
            // This Timer constructor leaves the timer idle until Change is called.
            _timer = new Timer(OnTimer);
        }

        /// <summary>
        /// The first tick comes one interval after Start, then one tick every interval.
        /// </summary>
        public void Start() => _timer.Change(_interval, _interval);

        public abstract void Elapsed();

        public void Dispose() => _timer.Dispose();

        private void OnTimer(object state)
        {
            // If the previous tick is still running, this tick is dropped rather than queued, so
            // Elapsed never overlaps itself.
            if (!Monitor.TryEnter(_timer))
                return;

            try
            {
                Elapsed();
            }
            catch (Exception ex)
            {
                // The worker name prefixes the message to tell workers apart in the log.
                Logger.Error(ex, $"{_name}: {ex.Message}");
            }
            finally
            {
                Monitor.Exit(_timer);
            }
        }
    }
}
