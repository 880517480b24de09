using System.Drawing;
using PelteMex.AppManager;
using PelteMex.Atom;

namespace PelteMex.Rubicon.AppManager
{
    /// <summary>
    /// The common part of the hosts of a main window: the window, its mode and the area waiting to
    /// be redrawn. Hosts with an input method override the input-method calls. It stands here,
    /// below PelteMex.Rubicon, because the main window (PelteMex.Atom) names its host.
    /// </summary>
    public abstract class MainWindowHostBase : IMainWindowHost
    {
        protected readonly IAppMngr _appMngr;
        private Rectangle _invalidateRect;

        protected MainWindowHostBase(IAppMngr appMngr)
        {
            _appMngr = appMngr;
        }

        public MainWindow MainWindow { get; protected set; }

        public ProjectSys.MpsManager ProjectManager { get; protected set; }

        public ApplicationMode Mode { get; protected set; }

        public Rectangle GetInvalidateRect() => _invalidateRect;

        /// <summary>
        /// Adds the area to what waits to be redrawn.
        /// </summary>
        public virtual void Invalidate(Rectangle rect)
        {
            _invalidateRect = _invalidateRect.IsEmpty ? rect : Rectangle.Union(_invalidateRect, rect);
        }

        /// <summary>
        /// Asks for the input method's highlight to be drawn now.
        /// </summary>
        public abstract void UpdateScreen();

        /// <summary>
        /// Called before and after a page is edited, with a name for the edit. Hosts that keep an
        /// undo history record the edit here.
        /// </summary>
        public virtual void OnPrePageEdit(Page page, string name)
        {
        }

        public virtual void OnPostPageEdit(Page page, string name)
        {
        }

        public virtual void ResetInputMethod()
        {
        }

        public virtual void ResetInputMethod(ScreenModelFlags flags)
        {
        }
    }
}
