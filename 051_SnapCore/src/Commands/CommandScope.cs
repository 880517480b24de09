namespace Snap.Core.Commands
{
    /// <summary>
    /// What a command acts on; CommandAttribute defaults to System.
    /// </summary>
    public enum CommandScope
    {
        System,
        PageSet,
        Button
    }
}
