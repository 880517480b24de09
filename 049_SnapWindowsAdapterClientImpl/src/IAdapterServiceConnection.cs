using System.Threading;
using System.Threading.Tasks;

namespace Snap.Windows.Adapter.Client
{
    /// <summary>
    /// Request/response connection to the adapter service.
    /// </summary>
    public interface IAdapterServiceConnection
    {
        bool IsOpen { get; }

        /// <summary>
        /// Connects to the service; false when it cannot.
        /// </summary>
        bool Open(CancellationToken ct = default);

        void Close();

        /// <summary>
        /// Calls a service method whose reply carries no data.
        /// </summary>
        Task InvokeAsync(string methodName, object parameter = null);

        /// <summary>
        /// Calls a service method and returns its reply data.
        /// </summary>
        Task<T> InvokeAsync<T>(string methodName, object parameter = null);
    }
}
