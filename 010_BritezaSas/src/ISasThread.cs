/*
 * Abstracts named worker threads: the factory takes optional start, end and idle hooks, and a
 * thread runs work either as a returned Task or synchronously through RunNow.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.Sas
{
    public interface ISasThreadFactory
    {
        ISasThread FactoryThread(
            string name,
            Action threadStart = null,
            Action threadEnd = null,
            Action threadIdle = null,
            int millisecondsIdleTimeout = -1);
    }

    public interface ISasThread : IDisposable
    {
        int IdleTimeout { get; set; }

        Task Run(Action action);

        void RunNow(Action action);
        TResult RunNow<TResult>(Func<TResult> function);
    }
}
