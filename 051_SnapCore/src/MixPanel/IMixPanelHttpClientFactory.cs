using System.Net.Http;

namespace Snap.Core.MixPanel
{
    /// <summary>
    /// Builds the HTTP client for the analytics service.
    /// </summary>
    public interface IMixPanelHttpClientFactory
    {
        HttpClient CreateClient();
    }
}
