namespace Snap.Windows.Adapter.Client
{
    /// <summary>
    /// Starts the adapter server process and tells whether it is running.
    /// </summary>
    public interface IServerController
    {
        /// <summary>
        /// True while the server process this controller started is alive.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Launches the server process.
        /// </summary>
        void Start();
    }
}
