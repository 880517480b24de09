namespace Snap.Core.Services
{
    /// <summary>
    /// The kind of build, read by name from the app's build properties.
    /// </summary>
    public enum AppType
    {
        Public,
        Alpha
    }
}
