/*
 * Disposable contract that adds an awaitable DisposeAsync alongside the synchronous Dispose.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.SignalSending
{
    public interface IAsyncDisposable : IDisposable
    {
        Task DisposeAsync();
    }
}
