using PelteMex.Atom;

namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// Adds, copies and deletes the page records of the open activity, and removes its projects.
    /// AddPage and DuplicatePage give the new page, or null when none was made.
    /// </summary>
    public interface IPageRecordService
    {
        Page AddPage(MainWindow mainWindow, string name, int width, int height);
        Page DuplicatePage(MainWindow mainWindow, int pageId, string name);
        bool DeletePage(int pageId);
        void RemoveProject(int projectId);
    }
}
