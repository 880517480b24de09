/*
 * Produces print data for project pages by id, using a private MainWindow built in the constructor
 * to open pages that are not already at hand. PrintPage prefers a page open in the OpenPageManager
 * or the passed window, cloning it when its mode matches the print window's, and otherwise opens
 * the page fresh; in use mode it lets startup scripts run for up to 18 seconds before rendering
 * through AtomPrintDataGenerator. Each call closes all pages in the print window and disposes any
 * local copy afterwards, and Dispose stops scripts and releases the window.
 */
using System;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.AppManager;
using PelteMex.Core;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

namespace PelteMex.Rubicon.Printing
{
    [RubiconObjectProxyable]
    public class PagePrintDataGenerator : IPagePrintDataGenerator, IDisposable
    {
        private const int UseModeScriptWaitTimeMs = 18000;

        private readonly PagePrintOptions _options;
        private readonly OpenPageManager _openPageManager;
        private readonly AtomPrintDataGenerator _printDataGenerator;
        private readonly MainWindow _printWindow;

        public PagePrintDataGenerator(PagePrintOptions options, ApplicationMode mode, IAppMngr appMngr, MpsManager manager, 
            ITextMeasurementService textMeasurementService, OpenPageManager openPageManager, AtomPrintDataGenerator printDataGenerator)
        {
            _options = options;
            _openPageManager = openPageManager;
            _printDataGenerator = printDataGenerator;

            var dc = new AtomDC(textMeasurementService);
            _printWindow = new MainWindow(appMngr, new MpsContext(manager, appMngr.ScriptEngine, null), new PrintMainWndHost(mode), dc);
        }

        public PrintPageRenderData PrintPage(string pageId)
        {
            // Page ids are decimal integers in string form; int.Parse throws on anything else. No
            // outside window is passed, so only open pages or a fresh open are used.
            return PrintPage(null, int.Parse(pageId));
        }

        public System.Drawing.Size GetPageSize(string pageId)
        {
            Page localPage = null;
            try
            {
                // An open page is read directly; otherwise the page is opened on the print window
                // only to read its size, and disposed in finally.
                var page = _openPageManager?.FindOpenPage(int.Parse(pageId));
                if (page == null)
                {
                    page = Page.OpenPage(_printWindow, int.Parse(pageId));
                    localPage = page;
                }

                // Size.Empty when the page cannot be found.
                return page?.Size ?? Size.Empty;
            }
            finally
            {
                _printWindow.PageCloseAll();
                localPage?.Dispose();
            }
        }

        public PrintPageRenderData PrintPage(MainWindow mainWindow, int pageId)
        {
            Page localPage = null;
            try
            {
                // Search order: a page open in the manager, then the given window's current page
                // when its id matches.
                var page = _openPageManager?.FindOpenPage(pageId);
                if (page == null && mainWindow != null)
                {
                    if (mainWindow.CurrentPage?.PageId == pageId)
                    {
                        //Clone so we don't have race conditions with the RubiconContext
                        localPage = (Page)mainWindow.CurrentPage.Clone();
                        page = localPage;
                    }
                }

                // A page whose mode differs from the print window's is not reused; the print
                // window opens the page itself instead.
                if (page != null && page.Mode == _printWindow.Mode)
                {
                    //Clone so we don't have race conditions with the RubiconContext during PageClosed
                    localPage = (Page)page.Clone();
                    page = localPage;
                }
                else
                {
                    page = _printWindow.PageOpen(pageId);
                }

                if (page != null)
                {
                    // Startup scripts are waited for only in use mode.
                    if (_printWindow.Mode == ApplicationMode.Use)
                    {
                        WaitForStartupScripts();
                    }

                    return _printDataGenerator.GeneratePrintData(pageId.ToString(), page, _options);
                }

                return null;
            }
            finally
            {
                // Runs on every exit path, exceptions included, so the print window holds no pages
                // between calls.
                _printWindow.PageCloseAll();
                localPage?.Dispose();
            }
        }

        private void WaitForStartupScripts()
        {
            var startTime = Environment.TickCount;
            // Pumps the script context until it stops running or 18000 ms pass; the subtraction
            // wraps and the mask clears the sign bit, so elapsed time stays non-negative across a
            // tick-count wrap. Anything still running is stopped before rendering.
            while (_printWindow.ProjectContext.IsRunning && ((Environment.TickCount - startTime) & int.MaxValue) < UseModeScriptWaitTimeMs)
            {
                _printWindow.ProjectContext.Update();
            }
            _printWindow.ProjectContext.StopAll();
        }

        public void Dispose()
        {
            // Scripts are stopped before the window is disposed.
            _printWindow?.ProjectContext?.StopAll();
            _printWindow?.Dispose();
        }
    }
}
