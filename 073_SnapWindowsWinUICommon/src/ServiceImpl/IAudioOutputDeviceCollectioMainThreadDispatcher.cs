/*
 * Contract for running an asynchronous delegate, with or without a result, and awaiting it through
 * the returned task.
 */
using Microsoft.UI.Dispatching;
using System.Threading.Tasks;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public interface IAudioOutputDeviceCollectioMainThreadDispatcher
    {
        public Task RunTaskAsync(System.Func<Task> ddelegate);
        public Task<T> RunTaskAsync<T>(System.Func<Task<T>> ddelegate);
    }
}
