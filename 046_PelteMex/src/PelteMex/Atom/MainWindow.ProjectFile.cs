namespace PelteMex.Atom
{
    /// <summary>
    /// Opening the pages of the window's project.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Opens the page of the record ID from the window's project and shows it in place of
        /// the current page. Null, with the current page kept, when the project has no such page.
        /// </summary>
        public Page PageOpen(int recordId)
        {
            var page = Page.OpenPage(this, recordId);
            if (page != null)
                ChangePage(page);
            return page;
        }
    }
}
