using System;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Http
{
    /// <summary>
    /// Lets the platform supply its own HTTP client provider for the program's services.
    /// </summary>
    public interface IHttpClientProviderService
    {
        IHttpClientProvider FactoryHttpClientProvider(Func<CancellationToken, Task<string>> getTokenAsync);
    }
}
