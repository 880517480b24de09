/*
 * Runs the page export wizard. It starts with the page picker and then shows a package description
 * page. After that it goes to a share page, a local file page, or straight to an in-progress page
 * that starts the export. FactoryNextPage picks the next page from the current page and the
 * destination. Each created page is kept in a field so later steps can read its values. Through a
 * callback, the description page can pre-assign a file handler and path, and then local export
 * skips the file page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.ImportExport;

namespace Snap.Core.ViewModels.Editor.Page
{
    public class ExportPagesWizardViewModel : WizardViewModelBase
    {
        private readonly ExportDestination _destination;
        private readonly ExportPagesPickerViewModel _pickerViewModel;

        private ExportPackageDescriptionViewModel _descriptionViewModel;
        private ExportPackageInProgressViewModel _inProgressViewModel;
        private ExportPackageLocalViewModel _localViewModel;
        private ExportPackageShareViewModel _shareViewModel;
        /// <summary>
        /// Filled through SetPreAssignedExportFileHandler; Local export skips the file page only
        /// when the handler and a non-empty path are both set.
        /// </summary>
        private IExportFileHandler _preAssignedExportFileHandler;
        private string _preAssignedExportPath;

        public ExportPagesWizardViewModel(IPageSetEditor editor, ExportDestination destination, Action<ModalResult> resultAction, IEnumerable<Guid>? selectedPages = null) : base(editor, resultAction)
        {
            // ShareSync is rejected at construction, so no later step has to handle it.
            if (destination == ExportDestination.ShareSync)
            {
                throw new ArgumentException("ShareSync is not valid for exporting pages");
            }

            _destination = destination;
            _pickerViewModel = new ExportPagesPickerViewModel(destination, editor, selectedPages);
            Initialize(_pickerViewModel);

            Localize();
        }

        protected override bool NewPageRequired()
        {
            // Adds one rule to the base rule: a new page is always built when the next stacked
            // page is the in-progress page, so an old export page is never shown again.
            return base.NewPageRequired() || NavigationStack.PeekNextPage() == _inProgressViewModel;
        }

        protected override void GoNext()
        {
            if (_localViewModel != null && NavigationStack.PeekNextPage() == _localViewModel)
            {
                // When stepping forward again to an existing local page, this copies the
                // description name once more, because the user may have edited it after going
                // back.
                _localViewModel.SuggestedFileName = _descriptionViewModel.Name;
            }

            base.GoNext();
        }

        protected override WizardPageViewModelBase FactoryNextPage()
        {
            // This LINQ query is lazy, so it reads the selection at the moment an export starts.
            var selectedPageUids = _pickerViewModel.SelectedPages.Select(x => x.PageUniqueId);
            WizardPageViewModelBase nextPage = null;

            if (CurrentPage.ViewModel == _pickerViewModel)
            {
                // First() needs a non-empty selection; the picker page enables Next only when
                // pages are selected. The first selected page's name becomes the default package
                // name.
                var pageName = _pickerViewModel.SelectedPages.First().PageName;
                nextPage = _descriptionViewModel = new ExportPackageDescriptionViewModel(pageName, null, ImportExportType.Pages, _destination, SetPreAssignedExportFileHandler);
            }
            else if (CurrentPage.ViewModel == _descriptionViewModel)
            {
                // Paths per destination: Share goes description → share → in-progress; Local goes
                // description → local → in-progress, or straight to in-progress when a handler and
                // path are pre-assigned; the remaining destination goes straight to in-progress.
                if (_destination == ExportDestination.MyTobiiPeltemex)
                {
                    nextPage = _inProgressViewModel = new ExportPackageInProgressViewModel(null, "SavingFormat", _descriptionViewModel.Name, _descriptionViewModel.Description);
                    _inProgressViewModel.BeginPagesQuadaDorExport(Editor.PageSet, pages: selectedPageUids);
                }
                else if (_destination == ExportDestination.Share)
                {
                    nextPage = _shareViewModel = new ExportPackageShareViewModel(Editor.PageSet.User, Editor.PageSet.GetDescriptor(), ImportExportType.Pages, _destination);
                }
                else if (_destination == ExportDestination.Local)
                {
                    if (_preAssignedExportFileHandler == null || string.IsNullOrEmpty(_preAssignedExportPath))
                    {
                        // MakeValidFileName is applied to the package name before it is offered as
                        // the file name.
                        nextPage = _localViewModel = new ExportPackageLocalViewModel(_descriptionViewModel.Name.MakeValidFileName(), ImportExportType.Pages);
                    }
                    else
                    {
                        nextPage = _inProgressViewModel = new ExportPackageInProgressViewModel(null, "SavingFormat", _descriptionViewModel.Name, _descriptionViewModel.Description);
                        _inProgressViewModel.BeginPagesLocalExport(Editor.PageSet, pages: selectedPageUids, exportFileHandler: _preAssignedExportFileHandler, filePath: _preAssignedExportPath);
                    }
                }
            }
            else if (CurrentPage.ViewModel == _shareViewModel)
            {
                nextPage = _inProgressViewModel = new ExportPackageInProgressViewModel(null, "SharingFormat", _descriptionViewModel.Name, _descriptionViewModel.Description);
                // The contact emails entered on the share page are passed to the export.
                _inProgressViewModel.BeginPagesQuadaDorExport(Editor.PageSet, pages: selectedPageUids, shareEmails: _shareViewModel.ContactEmails);
            }
            else if (CurrentPage.ViewModel == _localViewModel)
            {
                nextPage = _inProgressViewModel = new ExportPackageInProgressViewModel(null, "SavingFormat", _descriptionViewModel.Name, _descriptionViewModel.Description);
                // The handler and path come from the user's choice on the local page, not from the
                // pre-assigned values.
                _inProgressViewModel.BeginPagesLocalExport(Editor.PageSet, pages: selectedPageUids, exportFileHandler: _localViewModel.ExportFileHandler, filePath: _localViewModel.ExportPath);
            }

            // Stays null when the current page matches no branch, for example the in-progress
            // page.
            return nextPage;
        }

        /// <summary>
        /// Handed to the description page, which calls it to store the handler and path that let
        /// Local export skip the file page.
        /// </summary>
        private void SetPreAssignedExportFileHandler(IExportFileHandler exportFileHandler, string filePath)
        {
            _preAssignedExportFileHandler = exportFileHandler;
            _preAssignedExportPath = filePath;
        }
    }
}
