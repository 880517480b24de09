// Replacement of MvvmCross written for this build from the program's calls.
using Microsoft.Extensions.DependencyInjection;

namespace MvvmCross.IoC
{
    /// <summary>
    /// Container over Microsoft.Extensions.DependencyInjection. Registering and resolving may
    /// alternate: the service provider is built again on the first resolve after a registration.
    /// It holds only given instances, so a rebuild never makes a second copy of a service.
    /// </summary>
    internal sealed class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly ServiceCollection _services = new ServiceCollection();
        private readonly object _lock = new object();
        private ServiceProvider _provider;

        public T Resolve<T>() where T : class
        {
            lock (_lock)
            {
                _provider ??= _services.BuildServiceProvider();
                return _provider.GetRequiredService<T>();
            }
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            lock (_lock)
            {
                _services.AddSingleton(theObject);
                // Given instances are not disposed by the provider, so dropping it loses nothing.
                _provider?.Dispose();
                _provider = null;
            }
        }
    }
}
