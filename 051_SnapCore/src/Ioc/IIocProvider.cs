using System;
using System.Collections.Generic;

namespace Snap.Core.Ioc
{
    /// <summary>
    /// The program's service container (see CoreIoc): services are registered first, and resolved
    /// once registration is complete.
    /// </summary>
    public interface IIocProvider : IDisposable
    {
        T Resolve<T>() where T : class;

        IEnumerable<T> ResolveAll<T>() where T : class;

        /// <summary>
        /// Returns false, with <paramref name="resolved"/> null, when no service is registered for T.
        /// </summary>
        bool TryResolve<T>(out T resolved) where T : class;

        void RegisterSingleton<TService>(TService instance) where TService : class;

        void RegisterSingleton<TService>() where TService : class;

        void RegisterSingleton<T>(Func<IServiceProvider, T> factory) where T : class;

        void RegisterSingleton<TService, TImplementation>() where TService : class where TImplementation : class, TService;

        /// <summary>
        /// Registers the implementation only when TService has no registration yet.
        /// </summary>
        void TryRegisterSingleton<TService, TImplementation>() where TService : class where TImplementation : class, TService;

        void RegisterTransient<TService, TImplementation>() where TService : class where TImplementation : class, TService;

        void RegisterTransient<T>(Func<IServiceProvider, T> factory) where T : class;
    }
}
