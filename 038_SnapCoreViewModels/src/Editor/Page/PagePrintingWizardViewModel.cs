/*
 * Runs the page-printing wizard: a picker for the pages, a warning page when more pages than the
 * service's threshold are chosen, an options page, then a progress page. A single
 * PagePrintingContext built from the editor's page set carries the chosen page IDs from GoNext to
 * the later pages and is disposed with the wizard. FactoryNextPage creates each following page
 * from the current one. NewPageRequired returns true for the progress and warning pages, and for
 * the options page when the warning applies, so the wizard builds them fresh. Cancelling the print
 * steps back from the progress page.
 */
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Printing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Snap.Core.ViewModels.Editor.Page
{
    public class PagePrintingWizardViewModel : WizardViewModelBase
    {
        private readonly IPagePrintingService _pagePrintingService;
        private readonly ExportPagesPickerViewModel _pickerViewModel;

        private PagePrintingOptionsViewModel _optionsViewModel;
        private PagePrintingProgressViewModel _progressViewModel;
        private PagePrintingWarningViewModel _warningViewModel;

        private PagePrintingContext _printingContext;

        public PagePrintingWizardViewModel(IPageSetEditor editor, Action<ModalResult> resultAction) :
            base(editor, resultAction)
        {
            _pagePrintingService = CoreIoc.Provider.Resolve<IPagePrintingService>();
            // The context holds the page set and the page owner factory, is shared by every later
            // page, and is owned by this wizard, which disposes it in Dispose.
            _printingContext = new PagePrintingContext(editor.PageSet, CoreIoc.Provider.Resolve<IPagePrintingService>().CreateSnapPrintPageOwner);

            // The picker is created once and kept, while FactoryNextPage creates the warning,
            // options and progress pages anew each time.
            _pickerViewModel = new ExportPagesPickerViewModel("SelectPagesToPrintTitle", editor, null, true);

            Initialize(_pickerViewModel);
            Localize();
        }

        public Task SelectPagesAsync(IEnumerable<Guid> selectedPages)
        {
            return _pickerViewModel.SelectPagesAsync(selectedPages);
        }

        #region Base overrides

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Clearing the field after disposing makes a second Dispose call do nothing.
                _printingContext?.Dispose();
                _printingContext = null;
            }
        }

        /// <summary>
        /// Looks at the next page on the navigation stack; the options page is rebuilt only when
        /// the warning applies, otherwise the base class decides.
        /// </summary>
        protected override bool NewPageRequired()
        {
            var nextPage = _navigationStack.PeekNextPage();

            // If we're going to navigate forward to the progress page, always
            // return 'true' here and allow the wizard to create a new page

            if (nextPage == _progressViewModel)
            {
                return true;
            }

            // Similarly, if we are navigating forward to the warning or options page,
            // allow the wizard to create a new page

            if (nextPage == _warningViewModel ||
                (nextPage == _optionsViewModel && ShowPageCountWarning()))
            {
                return true;
            }

            return base.NewPageRequired();
        }

        protected override void GoNext()
        {
            if (CurrentPage.ViewModel == _pickerViewModel)
            {
                // The selection is copied into the context before base.GoNext, so
                // ShowPageCountWarning and the pages built next read the current selection rather
                // than a stale one.
                var result = _pickerViewModel.SelectedPages.Select(x => x.PageUniqueId);

                _printingContext.SetPrintPages(result);
            }

            base.GoNext();
        }

        /// <summary>
        /// Chooses the next page from the current one. Example with a threshold of 50: 80 selected
        /// pages lead to the warning page and then options; 30 lead straight to options. From the
        /// progress page, or any other page, it returns null.
        /// </summary>
        protected override WizardPageViewModelBase FactoryNextPage()
        {
            WizardPageViewModelBase nextPage = null;

            if (CurrentPage.ViewModel == _pickerViewModel)
            {
                if (ShowPageCountWarning())
                {
                    _warningViewModel = new PagePrintingWarningViewModel(
                        _pickerViewModel.SelectedPages.Count,
                        _pagePrintingService.PageCountWarningThreshold);

                    nextPage = _warningViewModel;
                }
                else
                {
                    _optionsViewModel = new PagePrintingOptionsViewModel(
                        _printingContext);

                    nextPage = _optionsViewModel;
                }
            }
            else if (CurrentPage.ViewModel == _warningViewModel)
            {
                _optionsViewModel = new PagePrintingOptionsViewModel(
                    _printingContext);

                nextPage = _optionsViewModel;
            }
            else if (CurrentPage.ViewModel == _optionsViewModel)
            {
                _progressViewModel = new PagePrintingProgressViewModel(
                        _printingContext,
                        OnPrintCancelled);

                nextPage = _progressViewModel;
            }

            return nextPage;
        }

        private void OnPrintCancelled()
        {
            // If the navigation stack is null, there is no UI and there is
            // nothing more to do.
            if (_navigationStack == null)
            {
                return;
            }

            // The wizard steps back only if the progress page is still showing, so a cancel after
            // leaving it changes nothing.
            if (CurrentPage.ViewModel == _progressViewModel)
            {
                GoBack();
            }
        }

        #endregion

        private bool ShowPageCountWarning()
        {
            // The comparison is strict: with a threshold of 50, exactly 50 pages show no warning
            // and 51 do.
            return _printingContext.PagesToPrint.Count >
                _pagePrintingService.PageCountWarningThreshold;
        }
    }
}
