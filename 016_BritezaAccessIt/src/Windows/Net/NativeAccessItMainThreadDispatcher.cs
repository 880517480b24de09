/*
 * Dispatcher that invokes the given delegate directly on the calling thread and returns its task,
 * with no thread switching.
 */
using System;
using System.Threading.Tasks;
using Briteza.AccessIt.Windows.Common;

namespace Briteza.AccessIt.Windows.Net
{
    public class NativeAccessItMainThreadDispatcher : IAccessItMainThreadDispatcher
    {
        public Task RunTaskAsync(Func<Task> ddelegate)
        {
            return ddelegate();
        }

        public Task<T> RunTaskAsync<T>(Func<Task<T>> ddelegate)
        {
            return ddelegate();
        }
    }
}
