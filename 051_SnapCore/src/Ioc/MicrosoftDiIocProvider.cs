/*
 * Container over Microsoft.Extensions.DependencyInjection that works in two phases. Register
 * methods add descriptors to a ServiceCollection, and SetTypeRegistrationCompleted then builds a
 * ServiceProvider and raises TypeRegistrationCompleted; only after that do the resolution methods
 * work. Registering after the build and resolving before it both throw InvalidOperationException.
 * Clear discards the built provider and all registrations and returns to the first phase with
 * logging registered again, while Dispose releases the provider without that reset.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.Ioc
{
    public sealed class MicrosoftDiIocProvider : IIocProvider, IServiceProvider, IDisposable
    {
        private ServiceCollection _services;
        private ServiceProvider _builtProvider;
        /// <summary>
        /// Guards building, disposing and clearing; the Register methods and GetService read
        /// _builtProvider without taking it.
        /// </summary>
        private readonly object _lock = new object();

        public MicrosoftDiIocProvider()
        {
            _services = new ServiceCollection();
            // Logging services are registered up front, here and again in Clear, so every fresh
            // collection starts with them.
            _services.AddLogging();
        }

        public event EventHandler TypeRegistrationCompleted;

        public bool IsTypeRegistrationComplete { get; private set; }

        public void Dispose()
        {
            lock (_lock)
            {
                _builtProvider?.Dispose();
                _builtProvider = null;
                // IsTypeRegistrationComplete keeps its value, and after disposal GetService throws
                // because no built provider remains.
                _services.Clear();
            }
        }

        /// <summary>
        /// Unlike TryResolve, this throws for a type with no registration. Both still throw before
        /// the provider is built, because GetService does.
        /// </summary>
        public T Resolve<T>() where T : class
        {
            if (TryResolve(out T service))
            {
                return service;
            }

            throw new InvalidOperationException($"Type {typeof(T).FullName} is not registered.");
        }

        public IEnumerable<T> ResolveAll<T>() where T : class
        {
            // Cast is lazy, so elements are converted as the caller enumerates, and a type with no
            // registrations yields an empty sequence.
            return GetServices(typeof(T)).Cast<T>();
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var service = GetService(typeof(T));

            if (service != null)
            {
                resolved = (T)service;
                return true;
            }

            resolved = null;
            return false;
        }

        /// <summary>
        /// The instance is registered under the static type TService, so an instance passed as its
        /// base type can be resolved only as that base.
        /// </summary>
        public void RegisterSingleton<TService>(TService instance) where TService : class
        {
            if (_builtProvider != null)
            {
                throw new InvalidOperationException("The service provider is already built.");
            }

            _services.AddSingleton(instance);
        }

        public void RegisterSingleton<TService>() where TService : class
        {
            if (_builtProvider != null)
            {
                throw new InvalidOperationException("The service provider is already built.");
            }

            _services.AddSingleton<TService>();
        }

        public void RegisterSingleton<T>(Func<IServiceProvider, T> factory) where T : class
        {
            if (_builtProvider != null)
            {
                throw new InvalidOperationException("The service provider is already built.");
            }

            _services.AddSingleton(factory);
        }

        public void RegisterSingleton<TService, TImplementation>() where TService : class where TImplementation : class, TService
        {
            if (_builtProvider != null)
            {
                throw new InvalidOperationException("The service provider is already built.");
            }

            _services.AddSingleton<TService, TImplementation>();
        }

        public void TryRegisterSingleton<TService, TImplementation>() where TService : class where TImplementation : class, TService
        {
            if (_builtProvider != null)
            {
                throw new InvalidOperationException("The service provider is already built.");
            }

            // Adds nothing when TService already has a registration, so an earlier registration
            // for it wins.
            _services.TryAddSingleton<TService, TImplementation>();
        }

        public void RegisterTransient<TService, TImplementation>() where TService : class where TImplementation : class, TService
        {
            if (_builtProvider != null)
            {
                throw new InvalidOperationException("The service provider is already built.");
            }

            _services.AddTransient<TService, TImplementation>();
        }

        public void RegisterTransient<T>(Func<IServiceProvider, T> factory) where T : class
        {
            if (_builtProvider != null)
            {
                throw new InvalidOperationException("The service provider is already built.");
            }

            // The factory runs on every resolve, producing a new instance each time.
            _services.AddTransient(factory);
        }

        /// <summary>
        /// Succeeds once per registration cycle; a second call throws until Clear resets the state.
        /// The event is raised outside the lock, on the calling thread.
        /// </summary>
        public void SetTypeRegistrationCompleted()
        {
            lock (_lock)
            {
                if (_builtProvider != null)
                {
                    throw new InvalidOperationException("The service provider is already built.");
                }

                // Singletons registered by type are created on their first resolve, not here.
                _builtProvider = _services.BuildServiceProvider();
            }

            IsTypeRegistrationComplete = true;
            TypeRegistrationCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            lock (_lock)
            {
                _builtProvider?.Dispose();
                _builtProvider = null;
                _services.Clear();
                _services = new ServiceCollection();
                _services.AddLogging();
                IsTypeRegistrationComplete = false;
            }
        }

        public object GetService(Type serviceType)
        {
            if (_builtProvider == null)
            {
                throw new InvalidOperationException("The service provider is not built.");
            }

            // Returns null for a type with no registration, which TryResolve turns into false.
            return _builtProvider.GetService(serviceType);
        }

        private IEnumerable<object> GetServices(Type serviceType)
        {
            if (_builtProvider == null)
            {
                throw new InvalidOperationException("The service provider is not built.");
            }

            return _builtProvider.GetServices(serviceType);
        }
    }
}
