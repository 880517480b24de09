namespace Briteza.AccessIt
{
    /// <summary>
    /// An input event for the adapter; AccessItMessage turns keyboard and mouse events into messages.
    /// </summary>
    public abstract class AccessItEvent
    {
    }
}
