namespace PelteMex.Interfaces
{
    /// <summary>
    /// A system dialog (message box, file picker and the like) that a page or script asks the
    /// app for.
    /// </summary>
    public interface IAtomSystemDialog
    {
    }
}
