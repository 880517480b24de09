/*
 * Declares a way to run an async delegate on the main thread and await its result.
 */
using System;
using System.Threading.Tasks;
namespace Briteza.AccessIt
{
    public interface IAccessItMainThreadDispatcher
    {
        Task RunTaskAsync(Func<Task> ddelegate);
        Task<T> RunTaskAsync<T>(Func<Task<T>> ddelegate);
    }
}
