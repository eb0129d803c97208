using System;
using System.Collections.ObjectModel;
using Avalonia.Threading;

namespace norlenex.Util
{
    /// <summary>
    /// ObservableCollection that may be changed from any thread: each change is made on the UI
    /// thread, where bound views read it, and the call returns when it is done.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            OnUIThread(() => base.InsertItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            OnUIThread(() => base.RemoveItem(index));
        }

        protected override void SetItem(int index, T item)
        {
            OnUIThread(() => base.SetItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            OnUIThread(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            OnUIThread(() => base.ClearItems());
        }

        private static void OnUIThread(Action change)
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                change();
            }
            else
            {
                Dispatcher.UIThread.Invoke(change);
            }
        }
    }
}
