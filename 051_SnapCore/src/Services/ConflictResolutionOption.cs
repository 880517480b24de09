namespace Snap.Core.Services
{
    /// <summary>
    /// How a page conflict found while importing is resolved: not yet, keep the local page, or take
    /// the imported one.
    /// </summary>
    public enum ConflictResolutionOption
    {
        Unresolved,
        UseMine,
        UseTheirs
    }
}
