/*
 * Each delegate shape gets its own Create overload: it takes one argument T or none, and returns
 * nothing (one-argument only), a TReturn, a Task or a Task<TReturn>.
 */
using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Wraps .NET delegates as callbacks the script side can call.
    /// </summary>
    public interface IRubiconCallbackFactory
    {
        IRubiconCallback Create<T>(Action<T> action);
        IRubiconCallback Create(Func<Task> action);
        IRubiconCallback Create<TReturn>(Func<TReturn> action);
        IRubiconCallback Create<TReturn>(Func<Task<TReturn>> action);
        IRubiconCallback Create<T>(Func<T, Task> action);
        IRubiconCallback Create<T, TReturn>(Func<T, TReturn> action);
        IRubiconCallback Create<T, TReturn>(Func<T, Task<TReturn>> action);
    }
}
