using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// What hosts a main window: its project, the window itself and the area that waits to be
    /// redrawn.
    /// </summary>
    public interface IMainWindowHost
    {
        MainWindow MainWindow { get; }

        /// <summary>
        /// The open project file; null while none is open.
        /// </summary>
        ProjectSys.MpsManager ProjectManager { get; }

        /// <summary>
        /// The mode the window runs in.
        /// </summary>
        ApplicationMode Mode { get; }

        /// <summary>
        /// The part of the window that needs drawing; empty when nothing does.
        /// </summary>
        Rectangle GetInvalidateRect();
    }
}
