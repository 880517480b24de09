namespace PelteMex.Atom
{
    /// <summary>
    /// The mode a main window runs in. Play, Player and Run are other names for Use: the host keeps
    /// handlers for Use and Design only, and the print managers give Use or Player as the same
    /// default.
    /// </summary>
    public enum ApplicationMode
    {
        None,
        Use,
        Design,
        Play = Use,
        Player = Use,
        Run = Use
    }
}
