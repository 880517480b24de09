/*
 * Queues work onto the dispatcher queue captured by Initialize, which must run on the thread that
 * owns that queue before either invoke method is used.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Briteza.IrAbstractionComponent.Utilities;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public class WinUiInvokeHelper : Briteza.IrAbstractionComponent.Utilities.IInvokeHelper
    {
        private DispatcherQueue _mainThreadDispatcher;

        public Task Initialize()
        {
            // Returns the calling thread's queue, or null on a thread that has none.
            _mainThreadDispatcher = DispatcherQueue.GetForCurrentThread();
            return Task.CompletedTask;
        }

        public Task InvokeIfRequired(Action action)
        {
            // Always queues, even when already on that thread, and the returned task completes at
            // once rather than when the action runs.
            _mainThreadDispatcher.TryEnqueue(() => action());
            return Task.CompletedTask;
        }

        public Task InvokeIfRequired<T>(Func<T> func)
        {
            // The function's result is discarded.
            _mainThreadDispatcher.TryEnqueue(() => func());
            return Task.CompletedTask;
        }
    }
}
