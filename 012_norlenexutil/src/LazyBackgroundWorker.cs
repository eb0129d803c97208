using System;
using System.Threading.Tasks;

namespace norlenex.Util
{
    /// <summary>
    /// Runs one action on a background thread. Run calls that arrive while it runs are folded into
    /// one more run after it, so a burst of changes costs at most one extra run.
    /// </summary>
    public class LazyBackgroundWorker
    {
        private readonly Action _action;
        private readonly object _sync = new object();
        private bool _isRunning;
        private bool _isPending;

        public LazyBackgroundWorker(Action action)
        {
            _action = action;
        }

        public void Run()
        {
            lock (_sync)
            {
                _isPending = true;
                if (_isRunning)
                {
                    return;
                }
                _isRunning = true;
            }
            Task.Run(Work);
        }

        private void Work()
        {
            while (true)
            {
                lock (_sync)
                {
                    if (!_isPending)
                    {
                        _isRunning = false;
                        return;
                    }
                    _isPending = false;
                }

                try
                {
                    _action();
                }
                catch (Exception ex)
                {
                    Log.Error($"Error: {ex}");
                }
            }
        }
    }
}
