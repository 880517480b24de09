namespace Snap.Core.Commands
{
    /// <summary>
    /// The kind of editor the command editor shows for a CommandParameterAttribute property.
    /// </summary>
    public enum CommandParameterEditorType
    {
        Bool,
        Int,
        String,
        PageId
    }
}
