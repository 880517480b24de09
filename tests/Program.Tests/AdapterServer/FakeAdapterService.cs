/*
 * Stands in for IAdapterService through DispatchProxy: any call on the interface reaches Invoke,
 * which queues the method and its arguments in Calls and returns whatever the answer function
 * gives.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Snap.Windows.Adapter.Contracts;

namespace Program.Tests.AdapterServer
{
    /// <summary>
    /// An IAdapterService that records each call and answers it through the given function.
    /// </summary>
    public class FakeAdapterService : DispatchProxy
    {
        private Func<MethodInfo, object[], object> _answer;

        public ConcurrentQueue<(MethodInfo Method, object[] Args)> Calls { get; } = new();

        public static IAdapterService Create(Func<MethodInfo, object[], object> answer)
        {
            // The proxy's generated type derives from FakeAdapterService, which lets the next line
            // cast it and set _answer.
            var service = DispatchProxy.Create<IAdapterService, FakeAdapterService>();
            ((FakeAdapterService)(object)service)._answer = answer;
            return service;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Enqueue((targetMethod, args));
            return _answer(targetMethod, args);
        }
    }
}
