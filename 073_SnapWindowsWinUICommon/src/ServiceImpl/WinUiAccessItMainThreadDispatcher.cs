/*
 * Lets AccessIt code run asynchronous work on the thread that owns a WinUI DispatcherQueue, in
 * plain and value-returning forms.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Snap.Windows.WinUI.Common.Common;
using Briteza.AccessIt;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public class WinUiAccessItMainThreadDispatcher : IAccessItMainThreadDispatcher
    {
        private readonly DispatcherQueue _dispatcher;

        public WinUiAccessItMainThreadDispatcher(DispatcherQueue dispatcher)
        {
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// On the dispatcher's own thread, the delegate runs inline and its task is returned
        /// directly. From any other thread, it is queued at Normal priority through the queue's
        /// RunTaskAsync.
        /// </summary>
        public Task RunTaskAsync(Func<Task> ddelegate)
        {
            if (_dispatcher.HasThreadAccess)
            {
                return ddelegate();
            }
            return _dispatcher.RunTaskAsync(ddelegate, DispatcherQueuePriority.Normal);
        }

        public Task<T> RunTaskAsync<T>(Func<Task<T>> ddelegate)
        {
            if (_dispatcher.HasThreadAccess)
            {
                return ddelegate();
            }
            return _dispatcher.RunTaskAsync(ddelegate, DispatcherQueuePriority.Normal);
        }
    }
}
