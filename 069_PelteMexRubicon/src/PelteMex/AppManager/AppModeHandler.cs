namespace PelteMex.AppManager
{
    using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
    using PelteMex.Atom;
    using PelteMex.Rubicon.AppManager;
    using PelteMex.Rubicon.Rubicon;

    /// <summary>
    /// Base for per-mode input handlers. All hooks are no-ops by default, and OnModeSwitch allows
    /// every switch unless overridden.
    /// </summary>
    public class AppModeHandler : InputHandler
    {
        #region private data members

        protected ApplicationMode _modeType;
        protected MainWindowHost _owner;

        #endregion

        #region constructors
        /// <summary>
        /// Being private, this constructor makes derived classes and callers supply an owner and a
        /// mode.
        /// </summary>
        private AppModeHandler() { }

        /// <summary>
        /// Minimum constructor
        /// </summary>
        public AppModeHandler(MainWindowHost owner, ApplicationMode type)
        {
            _owner = owner;
            _modeType = type;
        }

        #endregion

        public MainWindowHost Owner { get { return _owner; } }
        public ApplicationMode ModeType { get { return _modeType; } }

        /// <summary>
        /// These helpers forward to _owner, so they need a handler built with a non-null owner.
        /// </summary>
        protected internal void CursorSet(AtomCursor cursor)
        {
            _owner.MainWindow.Cursor = cursor;
        }

        protected internal void Focus()
        {
            _owner.Focus();
        }

        protected internal void Invalidate(System.Drawing.Rectangle rect)
        {
            _owner.Invalidate(rect);
        }

        #region public methods
        /// <summary>
        /// Take the handler from an inactive to active mode
        /// </summary>
        public virtual void OnStart(ApplicationMode prevMode)
        {
        }

        /// <summary>
        /// Take the handler from active to inactive due to the change between modes
        /// </summary>
        public virtual void OnStop(ApplicationMode newMode)
        {
        }

        public virtual void OnLostFocus()
        {
        }

        /// <summary>
        /// Not set by the constructor; it stays null until a caller assigns it.
        /// </summary>
        public IAtomCommander AtomCommander { get; set; }

        public virtual void OnPrePageChanged(Page curPage, bool isUndoRedo)
        {
        }

        public virtual void OnPostPageChanged(Page newPage, bool isUndoRedo)
        {
        }

        public virtual void OnPopupChanged(Page popup, bool opened)
        {
        }

        /// <summary>
        /// Determine if application mode switching should be allowed
        /// </summary>
        /// <param name="newMode">Mode application is switching to.</param>
        /// <returns>true if mode switching is allowed, false otherwise.</returns>
        public virtual bool OnModeSwitch(ApplicationMode newMode)
        {
            return true;
        }

        /// <summary>
        /// Notification that a child's transformation properties have changed
        /// </summary>
        /// <param name="child">Atom being moved/resized</param>
        /// <param name="type">Type of transformation performed</param>
        public virtual void OnChildTransformChanged(Atom child, AtomTransformType type)
        {
        }
        #endregion
    }
}
