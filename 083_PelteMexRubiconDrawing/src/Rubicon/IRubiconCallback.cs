namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// A callback handed to the script side (made by IRubiconCallbackFactory). It stands here,
    /// beside the render data that carries it, so the renderers need not reference the engine.
    /// </summary>
    public interface IRubiconCallback
    {
    }
}
