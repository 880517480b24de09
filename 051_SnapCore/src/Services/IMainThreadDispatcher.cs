/*
 * Requests an action to run on the main thread, awaitable or not.
 */
using System;
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    public interface IMainThreadDispatcher
    {
        Task RequestMainThreadActionAsync(Action action);

        void RequestMainThreadAction(Action action);
    }
}
