namespace Snap.Core.Services
{
    /// <summary>
    /// Tells whether a phone call is going on (speech is routed differently during a call).
    /// </summary>
    public interface ICallObserverService
    {
        CallState State { get; }
    }
}
