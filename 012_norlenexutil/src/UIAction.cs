using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace norlenex.Util
{
    /// <summary>
    /// Hands work to the UI thread, or to a thread of its own for long or blocking work.
    /// </summary>
    public static class UIAction
    {
        /// <summary>
        /// Runs the action on the UI thread and returns when it has run (callers read what it
        /// set right after, e.g. ObservableCollectionHelper.Do's result).
        /// </summary>
        public static void Run(Action action)
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.UIThread.Invoke(action);
            }
        }

        /// <summary>
        /// Queues the action on the UI thread; the task ends when it has run.
        /// </summary>
        public static Task RunAsync(Action action)
        {
            return Dispatcher.UIThread.InvokeAsync(action).GetTask();
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it, so what it sets is there on return.
        /// </summary>
        public static void STARun(Action action)
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.UIThread.Invoke(action);
            }
        }

        /// <summary>
        /// Starts the action on a background thread of its own (single-threaded apartment where the
        /// platform has apartments) and returns that thread. A failure is logged.
        /// </summary>
        public static Thread STAAsync(Action action)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.Error($"Error: {ex}");
                }
            });
            thread.IsBackground = true;
            if (OperatingSystem.IsWindows())
            {
                thread.SetApartmentState(ApartmentState.STA);
            }
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Runs the action on the UI thread after the given milliseconds.
        /// </summary>
        public static void DelayRun(Action action, int milliseconds)
        {
            Task.Delay(milliseconds).ContinueWith(_ => Dispatcher.UIThread.Post(action));
        }

        /// <summary>
        /// DelayRun for a function whose result is not needed.
        /// </summary>
        public static void DelayRunFunction<T>(Func<T> function, int milliseconds)
        {
            DelayRun(() => function(), milliseconds);
        }
    }
}
