namespace PelteMex.Atom
{
    /// <summary>
    /// The mode a main window runs in. Play, Player and Run are other names for Use: the host keeps
    /// handlers for Use and Design only, and the print managers give Use or Player as the same
    /// default. Use is the enum's default, which the Atlas player creates its window in.
    /// </summary>
    public enum ApplicationMode
    {
        Use,
        Design,
        None,
        Play = Use,
        Player = Use,
        Run = Use
    }
}
