namespace Snap.Core.Services
{
    /// <summary>
    /// Whether a phone call is going on.
    /// </summary>
    public enum CallState
    {
        None,
        CallActive
    }
}
