namespace Snap.Windows.Adapter.Client
{
    /// <summary>
    /// Creates the controller the client uses to launch the adapter server.
    /// </summary>
    public interface IServerControllerFactory
    {
        IServerController FactoryController(IAdapterServiceClientLogger logger);
    }
}
