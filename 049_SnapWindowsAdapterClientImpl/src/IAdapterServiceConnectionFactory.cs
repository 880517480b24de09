using Snap.Windows.Adapter.Contracts;

namespace Snap.Windows.Adapter.Client
{
    /// <summary>
    /// Creates connections to the adapter service; events from the service go to the callback.
    /// </summary>
    public interface IAdapterServiceConnectionFactory
    {
        IAdapterServiceConnection FactoryConnection(IAdapterServiceCallback? callback, IAdapterServiceClientLogger? logger);
    }
}
