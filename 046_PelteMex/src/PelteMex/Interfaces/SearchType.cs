namespace PelteMex.Interfaces
{
    /// <summary>
    /// The kinds of search a provider can be registered for.
    /// </summary>
    public enum SearchType
    {
        Text,
        Symbol,
        Vocabulary,
        Project,
        ProjectTemplate,
        Gadget
    }
}
