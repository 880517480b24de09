namespace PelteMex.Atom
{
    public partial class Page
    {
        /// <summary>
        /// Set while the page is open as a dialog whose result a script waits for. Only scripts
        /// open pages so, and no script interpreter is part of this build, so nothing sets it yet.
        /// </summary>
        public bool PendingDialogResult { get; set; }
    }
}
