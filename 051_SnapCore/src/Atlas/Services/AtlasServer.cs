namespace Snap.Core.Atlas.Services
{
    /// <summary>
    /// The Atlas service environments; several Snap servers share each one.
    /// </summary>
    public enum AtlasServer
    {
        Production,
        Staging,
        Test
    }
}
