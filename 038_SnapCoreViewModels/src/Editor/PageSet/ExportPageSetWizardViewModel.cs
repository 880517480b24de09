/*
 * Drives the export of one page set to a chosen destination through description, share, local-file
 * and in-progress pages. On each forward step, FactoryNextPage picks the next page from the
 * current page and the destination. Whenever it creates the in-progress page, it immediately
 * starts the matching export on it. The description page can pre-assign a file handler and path
 * through a callback, which lets a local export skip the file page. For sync exports, a helper
 * opens or borrows the page set, and disposing the wizard releases it.
 */
using System;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    /// <summary>
    /// The first page depends on the destination. ShareSync starts at the share page; every other
    /// destination starts at the description page.
    /// </summary>
    public class ExportPageSetWizardViewModel : WizardViewModelBase
    {        
        private readonly ExportDestination _destination;

        /// <summary>
        /// Null when the destination is ShareSync, since that path starts at the share page.
        /// </summary>
        private readonly ExportPackageDescriptionViewModel _descriptionViewModel;
        private ExportPackageInProgressViewModel _inProgressViewModel;

        // Shared
        private ExportPackageLocalViewModel _localViewModel;
        /// <summary>
        /// Created either as the first page for ShareSync or after the description page for Share;
        /// null otherwise.
        /// </summary>
        private ExportPackageShareViewModel _shareViewModel;
        /// <summary>
        /// Holds the page set used by the latest sync export; it is replaced on each new sync
        /// export and released in Dispose.
        /// </summary>
        private TempPageSetDisposer _pageSetDisposer;
        /// <summary>
        /// Both fields are filled by the description page's callback. A local export bypasses the
        /// file page only when the handler is non-null and the path is non-empty.
        /// </summary>
        private IExportFileHandler _preAssignedExportFileHandler;
        private string _preAssignedExportPath;

        public ExportPageSetWizardViewModel(IPageSetEditor editor, IPageSetDescriptor pageSet, ExportDestination destination, Action<ModalResult> resultAction) : base (editor, resultAction)
        {
            if (editor == null)
            {
                throw new ArgumentNullException(nameof(editor));
            }

            if (pageSet == null)
            {
                throw new ArgumentNullException(nameof(pageSet));
            }

            PageSetToExport = pageSet;
            _destination = destination;

            WizardPageViewModelBase firstViewModel;
            if (_destination != ExportDestination.ShareSync)
            {
                var name = PageSetToExport.FriendlyName;
                firstViewModel = _descriptionViewModel = new ExportPackageDescriptionViewModel(name, PageSetToExport.Description, ImportExportType.PageSet, _destination, SetPreAssignedExportFileHandler);
            }
            else // Syncing doesn't need the details page since name/description are uploaded with the user info
            {
                firstViewModel = _shareViewModel = new ExportPackageShareViewModel(editor.PageSet.User, PageSetToExport, ImportExportType.PageSet, _destination);
            }

            Initialize(firstViewModel);

            Localize();
        }

        public IPageSetDescriptor PageSetToExport { get; }

        protected override bool NewPageRequired()
        {
            // Also requires a new page whenever the next page on the stack is the in-progress
            // page, so advancing again goes through FactoryNextPage and starts a new export
            // instead of revisiting the earlier one.
            return base.NewPageRequired() || _navigationStack.PeekNextPage() == _inProgressViewModel;
        }

        protected override void GoNext()
        {
            // Need to take the input from the detail page, and use it to seed the local page filename
            if (_localViewModel != null && NavigationStack.PeekNextPage() == _localViewModel)
            {
                // _descriptionViewModel is non-null here because the local page is only created
                // from the description page. The name is copied as typed, without the
                // MakeValidFileName step used when the page was first built.
                _localViewModel.SuggestedFileName = _descriptionViewModel.Name;
            }

            base.GoNext();
        }

        protected override WizardPageViewModelBase FactoryNextPage()
        {
            WizardPageViewModelBase viewModel = null;
            if (CurrentPage.ViewModel == _descriptionViewModel)
            {
                // MTD start export immediately
                if (_destination == ExportDestination.MyTobiiPeltemex)
                {
                    // The in-progress page must be created before BeginQuadaDorExport, which uses
                    // _inProgressViewModel.
                    viewModel = CreateInProgressViewModel(nameof(Strings.SavingFormat));
                    BeginQuadaDorExport();
                }
                else if (_destination == ExportDestination.Share)
                {
                    viewModel = _shareViewModel = new ExportPackageShareViewModel(_editor.PageSet.User, _editor.PageSet.GetDescriptor(), ImportExportType.PageSet, _destination);
                }
                // If using a share destination that already has a selected file handler, create in progress view and start there, otherwise take the user to pick
                else if (_destination == ExportDestination.Local)
                {
                    if (_preAssignedExportFileHandler == null || string.IsNullOrEmpty(_preAssignedExportPath))
                    {
                        viewModel = _localViewModel = new ExportPackageLocalViewModel(StringExtensions.MakeValidFileName(_descriptionViewModel.Name), ImportExportType.PageSet);
                    }
                    else
                    {
                        viewModel = CreateInProgressViewModel(nameof(Strings.SavingFormat));
                        _inProgressViewModel.BeginPageSetLocalExport(_preAssignedExportFileHandler, _preAssignedExportPath, _descriptionViewModel.IncludeUsageData);
                    }
                }
            }
            else if (CurrentPage.ViewModel == _shareViewModel)
            {
                // Share start export
                viewModel = CreateInProgressViewModel(nameof(Strings.SharingFormat));
                BeginQuadaDorExport();
            }
            else if (CurrentPage.ViewModel == _localViewModel)
            {
                // Local start export
                viewModel = CreateInProgressViewModel(nameof(Strings.SavingFormat));
                // Uses the handler and path picked on the local page, with the usage-data choice
                // from the description page.
                _inProgressViewModel.BeginPageSetLocalExport(_localViewModel.ExportFileHandler, _localViewModel.ExportPath, _descriptionViewModel.IncludeUsageData);
            }

            return viewModel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This might be a temp disposable, so make sure to dispose it
                _pageSetDisposer?.Dispose();
                _pageSetDisposer = null;
            }

            base.Dispose(disposing);
        }

        private ExportPackageInProgressViewModel CreateInProgressViewModel(string actionFormatKey)
        {
            // For ShareSync there is no description page, so the name falls back to the page set's
            // friendly name and the description is null.
            var name = _descriptionViewModel?.Name ?? PageSetToExport.FriendlyName;
            var description = _descriptionViewModel?.Description;
            // Stored in the field because the export calls that follow read _inProgressViewModel.
            return _inProgressViewModel = new ExportPackageInProgressViewModel(PageSetToExport, actionFormatKey, name, description);
        }

        private void BeginQuadaDorExport()
        {
            if(_destination == ExportDestination.ShareSync)
            {
                _pageSetDisposer?.Dispose();
                _pageSetDisposer = new TempPageSetDisposer(PageSetToExport, _editor);

                // _shareViewModel is set here because ShareSync starts at the share page. The
                // helper's page set is the editor's open one when the descriptors match.
                _inProgressViewModel.BeginPageSetSyncingExport(_pageSetDisposer.PageSet, _shareViewModel.ContactEmails, _shareViewModel.IsShareUpdate);
            }
            else
            {
                // ContactEmails is null when no share page was shown, as with MyTobiiPeltemex.
                _inProgressViewModel.BeginPageSetQuadaDorExport(_descriptionViewModel.IncludeUsageData, _shareViewModel?.ContactEmails);
            }
        }

        /// <summary>
        /// Callback handed to the description page; each call overwrites the previous handler and
        /// path.
        /// </summary>
        private void SetPreAssignedExportFileHandler(IExportFileHandler exportFileHandler, string filePath)
        {
            _preAssignedExportFileHandler = exportFileHandler;
            _preAssignedExportPath = filePath;
        }

        /// <summary>
        /// Disposes a temp IPageSetEditor if supplied a different IPageSetDescriptor than the current one
        /// </summary>
        private class TempPageSetDisposer : IDisposable
        {
            public TempPageSetDisposer(IPageSetDescriptor descriptor, IPageSetEditor editor)
            {
                // Equal descriptors mean the export targets the page set already open in the
                // editor, so it is borrowed and never disposed here.
                if (editor.PageSet.GetDescriptor().Equals(descriptor))
                {
                    PageSet = editor.PageSet;
                }
                else
                {
                    _disposePageSet = true;
                    // A different descriptor opens a separate PageSet from its file for the same
                    // user; this helper owns it and later disposes it.
                    PageSet = new EntityModel.PageSet(descriptor.FilePath, editor.PageSet.User);
                }
            }

            private readonly bool _disposePageSet;

            public IPageSet PageSet { get; private set; }

            public void Dispose()
            {
                if (_disposePageSet)
                {
                    PageSet?.Dispose();
                    // Setting PageSet to null makes a second Dispose a no-op.
                    PageSet = null;
                }
            }
        }
    }
}
