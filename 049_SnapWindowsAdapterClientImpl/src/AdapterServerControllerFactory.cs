/*
 * Hands out a new AdapterServerController on every call, passing the logger through so the
 * internal type stays hidden from callers.
 */
namespace Snap.Windows.Adapter.Client.Impl
{
    public sealed class AdapterServerControllerFactory : IServerControllerFactory
    {
        public IServerController FactoryController(IAdapterServiceClientLogger logger)
        {
            return new AdapterServerController(logger);
        }
    }
}
