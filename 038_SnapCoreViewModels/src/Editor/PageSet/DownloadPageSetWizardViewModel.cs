using System;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    /// <summary>
    /// Steps: picker, then download, then name. The download step is skipped when the selected
    /// package maps to the file already downloaded.
    /// </summary>
    public class DownloadPageSetWizardViewModel : WizardViewModelBase
    {
        private readonly IAppPaths _appPaths;
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<DownloadPageSetWizardViewModel>>();

        private readonly DownloadPageSetPickerViewModel _pickerViewModel;
        private NewPageSetNameViewModel _nameViewModel;
        private string _currentPageSetFilePath;
        private ImportPackageDownloadViewModel _downloadViewModel;
        private IPageSetDescriptor _selectedPageSet;

        public DownloadPageSetWizardViewModel(IPageSetEditor editor, Action<ModalResult> resultAction) : base(editor, resultAction)
        {
            _appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            
            _pickerViewModel = new DownloadPageSetPickerViewModel(editor.PageSet.User);

            Initialize(_pickerViewModel);

            Localize();
        }

        public IPageSetDescriptor SelectedPageSet
        {
            get => _selectedPageSet;
            private set
            {
                if (Equals(_selectedPageSet, value))
                {
                    return;
                }

                _selectedPageSet = value;
                RaisePropertyChanged(() => SelectedPageSet);
            }
        }

        public string NewPageSetName => _nameViewModel?.Name;

        /// <summary>
        /// Reads SelectedPackage directly, so query this only once a package is selected.
        /// </summary>
        public bool IsSyncedPageSet => _pickerViewModel.SelectedPackage.SyncEnabled;

        /// <summary>
        /// Going back from the name page returns to the picker without redisplaying the finished
        /// download page.
        /// </summary>
        protected override void GoBack()
        {
            // If going back from the name, we need to navigate any download notification expansion back to the start
            if (_navigationStack.PeekPreviousPage() == _pickerViewModel)
            {
                // The refresh is not awaited, so navigation goes ahead at once.
                _pickerViewModel.RefreshPackages().FireAndForget(_logger);
            }
            else if (_navigationStack.PeekPreviousPage() == _downloadViewModel)
            {
                _pickerViewModel.RefreshPackages().FireAndForget(_logger);
                // Jumps past the download page straight to the picker. OnPageChanged is raised
                // here because base.GoBack is skipped.
                _navigationStack.NavigateBackTo(_pickerViewModel);
                OnPageChanged();
                return;
            }

            base.GoBack();
        }

        protected override bool NewPageRequired()
        {
            // If have already moved forward, and going back to the picker, and the picker selected file is not the same as the
            // previous page set, we need to create a new page to start fresh.
            if (CurrentPage.ViewModel == _pickerViewModel)
            {
                // The path is recomputed from the current selection. A different package gives a
                // different path, so the earlier name page is discarded.
                _currentPageSetFilePath = GetDownloadPath(_pickerViewModel.SelectedPackage);
                if (SelectedPageSet != null && !string.Equals(_currentPageSetFilePath, SelectedPageSet.FilePath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            // A fresh page is always built when the next page is the download page, so going
            // forward starts a new download instead of reusing the old view.
            return base.NewPageRequired() || _navigationStack.PeekNextPage() == _downloadViewModel;
        }

        protected override WizardPageViewModelBase FactoryNextPage()
        {
            WizardPageViewModelBase viewModel = null;
            var currentPage = CurrentPage;

            // Go to the name view, if we've already download the file
            if (currentPage.ViewModel == _pickerViewModel)
            {
                _currentPageSetFilePath = GetDownloadPath(_pickerViewModel.SelectedPackage);
                // A matching path means this package was already downloaded, so it goes straight
                // to the name page.
                if (SelectedPageSet != null && string.Equals(_currentPageSetFilePath, SelectedPageSet.FilePath,
                        StringComparison.OrdinalIgnoreCase))
                {
                    viewModel = _nameViewModel = new NewPageSetNameViewModel(SelectedPageSet.FriendlyName, nameof(Strings.GenericSave));
                }
                else
                {
                    viewModel = _downloadViewModel = new ImportPackageDownloadViewModel(ImportExportType.PageSet, IsSyncedPageSet);
                    _downloadViewModel.DownloadPackage(_currentPageSetFilePath, _pickerViewModel.SelectedPackage.Name, _pickerViewModel.SelectedPackage.Id, _pickerViewModel.SelectedPackage.ShareRequestId, _pickerViewModel.SelectedPackage.SyncEnabled, OnDownloadCompleted);
                }
            }
            else if (currentPage.ViewModel == _downloadViewModel)
            {
                SelectedPageSet = new LocalPageSetDescriptor(_currentPageSetFilePath);
                viewModel = _nameViewModel = new NewPageSetNameViewModel(SelectedPageSet.FriendlyName, nameof(Strings.GenericSave));
            }

            return viewModel;
        }

        private void OnDownloadCompleted()
        {
            // A non-synced download advances on its own. A synced one stays on the download page
            // and only records the downloaded set.
            if (!IsSyncedPageSet)
            {
                GoNext();
            }
            else
            {
                SelectedPageSet = new LocalPageSetDescriptor(_currentPageSetFilePath);
            }
        }

        private string GetDownloadPath(PackageInfoItem packageInfo)
        {
            // Create a unique hash name that's still friendly, and put it in the temp folder, since we'll clean it up later
            // Caution - GetHashCode isn't consistent across platforms, but since we're not reading the same data across platforms it shouldn't
            // matter in this context
            var downloadName = (packageInfo.Name + packageInfo.Id + packageInfo.DateCreated.ToString()).GetHashCode().ToString();

            return System.IO.Path.Combine(_appPaths.TempDir, downloadName + ".tmp");
        }
    }
}
