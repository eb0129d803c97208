using System;
using System.Linq;
using System.Threading;

namespace Norlenex.WebApi
{
    /// <summary>
    /// Api异步调用器
    /// </summary>
    public class ApiAsyncInvoker<T>
    {
        /// <summary>
        /// 请求响应数据
        /// </summary>
        protected T _response;

        /// <summary>
        /// Set by Start and never cleared, so calling Start again replaces the reference and leaves
        /// the earlier threads running untracked.
        /// </summary>
        private Thread _actionThread;

        /// <summary>
        /// Wait joins this thread and not the request thread, so Wait returns once the response
        /// arrives or the timeout expires, whichever comes first.
        /// </summary>
        private Thread _checkResponseThread;

        private volatile bool _responded;

        /// <summary>
        /// The timeout is in milliseconds and defaults to 30000, which is 30 seconds.
        /// </summary>
        public ApiAsyncInvoker(Func<T> requestAction, int timeOut = 30000)
        {
            this.RequestAction = requestAction;
            this.TimeOut = timeOut;
        }

        /// <summary>
        /// 超时时间
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// 请求方法
        /// </summary>
        public Func<T> RequestAction { get; protected set; }

        /// <summary>
        /// Raised on the polling thread and not the caller's thread, so Windows Forms handlers must
        /// marshal back to the UI themselves.
        /// </summary>
        public event ActionCompletedEventHandler<T> ActionCompleted;

        /// <summary>
        /// Raised when no response has arrived within TimeOut. The request thread is not stopped,
        /// and its late result is never reported.
        /// </summary>
        public event EventHandler ActionTimeOut;

        /// <summary>
        /// Starts the request and its watcher on two background threads, so neither one keeps the
        /// process alive on exit.
        /// </summary>
        public void Start()
        {
            this._actionThread = new Thread(() =>
            {
                try
                {
                    this.RunAction();
                    this._responded = true;
                }
                catch (Exception)
                {
                }
            });
            this._actionThread.IsBackground = true;
            this._actionThread.Start();
            this._checkResponseThread = new Thread(new ThreadStart(this.CheckResponse));
            this._checkResponseThread.IsBackground = true;
            this._checkResponseThread.Start();
        }

        /// <summary>
        /// Blocks until the watcher ends, which is at most about TimeOut plus one poll interval. It
        /// returns at once if Start was never called.
        /// </summary>
        public void Wait()
        {
            if (_checkResponseThread != null)
            {
                _checkResponseThread.Join();
            }
        }

        /// <summary>
        /// Derived classes can override this, but they must set _response, because the watcher
        /// decides between completion and timeout by whether it is null once this has returned.
        /// </summary>
        protected virtual void RunAction()
        {
            this._response = RequestAction.Invoke();
        }

        private void CheckResponse()
        {
            // Polls every 30 ms. With a TimeOut of 30000 that is up to 1000 checks. A TimeOut of
            // zero or less skips the loop and decides straight away.
            for (int i = 0; i < this.TimeOut && !this._responded && (this._response == null || typeof(T).IsValueType); i += 30)
            {
                Thread.Sleep(30);
            }
            // A request that returns null counts as a timeout. If T is a value type, the response
            // is never null, so completion is reported only once the request has returned.
            if (this._response == null || (typeof(T).IsValueType && !this._responded))
            {
                this.OnTimeOut();
            }
            else
            {
                this.OnCompleted();
            }
        }

        protected virtual void OnTimeOut()
        {
            if (this.ActionTimeOut != null)
            {
                this.ActionTimeOut(this, new EventArgs());
            }
        }

        protected virtual void OnCompleted()
        {
            if (this.ActionCompleted != null)
            {
                this.ActionCompleted(this, this._response);
            }
        }
    }
}
