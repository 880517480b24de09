using System.Drawing;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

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
        /// The mouse pointer shown over the window.
        /// </summary>
        AtomCursor Cursor { get; set; }

        /// <summary>
        /// The part of the window that needs drawing; empty when nothing does.
        /// </summary>
        Rectangle GetInvalidateRect();

        /// <summary>
        /// Adds the area to what waits to be redrawn.
        /// </summary>
        void Invalidate(Rectangle rect);

        /// <summary>
        /// Asks for the input method's highlight to be drawn now.
        /// </summary>
        void UpdateScreen();

        void ResetInputMethod();

        /// <summary>
        /// The type of the input method the window is driven by; setting it builds that method.
        /// </summary>
        InputMethodType InputType { get; set; }

        /// <summary>
        /// Reads the input method's settings in again.
        /// </summary>
        void ReloadInputMethod();

        /// <summary>
        /// Called before and after a page is edited, with a name for the edit. Hosts that keep an
        /// undo history record the edit here.
        /// </summary>
        void OnPrePageEdit(Page page, string name);

        void OnPostPageEdit(Page page, string name);

        /// <summary>
        /// Called when an atom of the window was moved, resized or scaled.
        /// </summary>
        void OnChildTransformChanged(Atom.Atom child, AtomTransformType type);
    }
}
