namespace Snap.Core.Services
{
    /// <summary>
    /// The release phase of the application.
    /// </summary>
    public enum ReleasePhase
    {
        Development = 0,
        PreProduction = 1,
        Production = 2,
        Alpha = 3,
    }
}
