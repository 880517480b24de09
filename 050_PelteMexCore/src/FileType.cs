namespace PelteMex.Core
{
    /// <summary>
    /// The kinds of file the app opens, each with its own extension.
    /// </summary>
    public enum FileType
    {
        Project,
        ProjectTemplate,
        Gadget
    }
}
