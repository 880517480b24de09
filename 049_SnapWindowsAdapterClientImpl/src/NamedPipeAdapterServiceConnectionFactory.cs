/*
 * Creates a NamedPipeAdapterConnection, passing the given callback and logger through unchanged,
 * either of which may be null.
 */
namespace Snap.Windows.Adapter.Client.Impl;

using Snap.Windows.Adapter.Contracts;

public sealed class NamedPipeAdapterServiceConnectionFactory : IAdapterServiceConnectionFactory
{
    public IAdapterServiceConnection FactoryConnection(IAdapterServiceCallback? callback, IAdapterServiceClientLogger? logger)
    {
        return new NamedPipeAdapterConnection(callback, logger);
    }
}
