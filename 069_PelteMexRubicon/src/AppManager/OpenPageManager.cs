using System;
using System.Collections.Generic;
using System.Linq;
using PelteMex.Atom;
using ProjectSys;

namespace PelteMex.Rubicon.AppManager
{
    /// <summary>
    /// The pages of a project kept open while they are edited, and the undo history of each page,
    /// both by PageId. Only Design mode keeps pages open: their edits wait there to be saved or
    /// printed, while other modes open pages afresh.
    /// </summary>
    public class OpenPageManager
    {
        private readonly Dictionary<int, Page> _openPages = new Dictionary<int, Page>();
        private readonly Dictionary<int, UndoRedoStack> _undoStacks = new Dictionary<int, UndoRedoStack>();

        public OpenPageManager(MpsManager manager)
        {
            ProjectManager = manager;
        }

        /// <summary>
        /// The project the pages belong to.
        /// </summary>
        public MpsManager ProjectManager { get; }

        /// <summary>
        /// Raised with each undo stack when it is made.
        /// </summary>
        public event Action<UndoRedoStack> UndoRedoStackCreated;

        /// <summary>
        /// The page's undo stack, made on first use.
        /// </summary>
        public UndoRedoStack GetPageUndoStack(int pageId)
        {
            if (!_undoStacks.TryGetValue(pageId, out var stack))
            {
                stack = new UndoRedoStack();
                _undoStacks.Add(pageId, stack);
                UndoRedoStackCreated?.Invoke(stack);
            }

            return stack;
        }

        /// <summary>
        /// Keeps the page shown in the mode open; a null page is none.
        /// </summary>
        public void TrackPage(ApplicationMode mode, Page page)
        {
            if (mode != ApplicationMode.Design || page == null)
                return;

            _openPages[page.PageId] = page;
        }

        /// <summary>
        /// In Design mode the open page of the ID, else the page opened afresh from the project in
        /// the window and kept open when the window is in Design mode. Null when the project has
        /// no such page.
        /// </summary>
        public Page OpenPage(MainWindow mainWindow, int pageId)
        {
            var page = mainWindow.Mode == ApplicationMode.Design ? FindOpenPage(pageId) : null;
            if (page == null)
            {
                page = Page.OpenPage(mainWindow, pageId);
                TrackPage(mainWindow.Mode, page);
            }

            return page;
        }

        /// <summary>
        /// The open page of the ID, or null.
        /// </summary>
        public Page FindOpenPage(int pageId)
        {
            return _openPages.TryGetValue(pageId, out var page) ? page : null;
        }

        public IEnumerable<Page> GetOpenPages()
        {
            return _openPages.Values;
        }

        /// <summary>
        /// Forgets the pages that were deleted (and so disposed) and their undo history.
        /// </summary>
        public void CleanupDeletedPages()
        {
            foreach (var pageId in _openPages.Where(p => p.Value.IsDisposed).Select(p => p.Key).ToList())
            {
                _openPages.Remove(pageId);
                _undoStacks.Remove(pageId);
            }
        }

        /// <summary>
        /// Forgets every open page and undo history, disposing the pages when asked.
        /// </summary>
        public void Clear(bool disposePages)
        {
            if (disposePages)
            {
                foreach (var page in _openPages.Values)
                    page.Dispose();
            }

            _openPages.Clear();
            _undoStacks.Clear();
        }
    }
}
