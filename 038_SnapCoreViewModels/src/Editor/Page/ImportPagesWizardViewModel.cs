/*
 * Runs a multi-step wizard that imports pages from a package into the page set being edited. From
 * the first step (a package picker or a local file chooser), the flow goes either through a
 * download step or straight to pre-processing by the import service. It then reaches a page picker
 * and finally an in-progress step that performs the import. The pre-processing result in
 * _preProcessingInfo is shared across steps. It is reused when the package path matches the one
 * already processed, compared case-insensitively, and is disposed with the wizard. NewPageRequired
 * decides whether a fresh step must be built, and FactoryNextPage builds it from whichever step is
 * current.
 */
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using static Snap.Core.EntityModel.PageSetUtilities;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.ImportExport;
using Microsoft.Extensions.Logging;
using System;
using System.IO;

namespace Snap.Core.ViewModels.Editor.Page;

public class ImportPagesWizardViewModel : WizardViewModelBase
{
	/// <summary>
	/// Used only to report failures of the fire-and-forget package refreshes in GoBack.
	/// </summary>
	private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<ImportPagesWizardViewModel>>();
	private readonly IAppPaths _appPaths;
	private readonly IFileStore _fileStore;
	private readonly bool _importAndLink;
	private readonly IPackageImportExportService _importService;
	private readonly ImportSource _importSource;
	private readonly ImportPagesLocalViewModel _localViewModel;
	private readonly ImportPackagePickerViewModel _pickerViewModel;
	private string _currentPackageFilePath;
	private ImportPackageDownloadViewModel _downloadViewModel;
	private ImportPagesInProgressViewModel _inProgressViewModel;
	private ImportPagesPickerViewModel _pagePickerViewModel;
	private IPackagePreProcessingInfo _preProcessingInfo;

	public ImportPagesWizardViewModel(IPageSetEditor editor,
		ImportSource importSource,
		bool importAndLink,
		Action<ModalResult> resultAction)
		: base(editor, resultAction)
	{
		_appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
		_fileStore = CoreIoc.Provider.Resolve<IFileStore>();
		_importService = CoreIoc.Provider.Resolve<IPackageImportExportService>();

		Editor = editor;
		_importSource = importSource;
		_importAndLink = importAndLink;

		WizardPageViewModelBase next = null;

		// Any other source value leaves next null, and that null is passed to Initialize as the
		// first step.
		switch(importSource) {
		case ImportSource.MyTobiiPeltemex:
			next = _pickerViewModel = new ImportPackagePickerViewModel(editor.PageSet.User, "SelectPageBundleFromMyTobiiPeltemex");
			break;

		case ImportSource.Local:
			next = _localViewModel = new ImportPagesLocalViewModel(new[] { LocalUserService.PageBundleFileExtension });
			break;
		}

		Initialize(next, null);
		Localize();
	}


	public PageInfo LinkedPage {
		get => _LinkedPage;
		private set {
			if (Equals(_LinkedPage, value)) {
				return;
			}
			_LinkedPage = value;
			RaisePropertyChanged(() => LinkedPage);
		}
	}
	private PageInfo _LinkedPage;


	/// <summary>
	/// When the previous step is the download step, it is skipped: the package list is refreshed
	/// and navigation jumps back to the picker. OnPageChanged is raised by hand because base.GoBack
	/// is bypassed.
	/// </summary>
	protected override void GoBack()
	{
		if (_navigationStack.PeekPreviousPage() == _pickerViewModel) {
			_pickerViewModel.RefreshPackages().FireAndForget(_logger);
		} else if (_navigationStack.PeekPreviousPage() == _downloadViewModel) {
			_pickerViewModel.RefreshPackages().FireAndForget(_logger);
			_navigationStack.NavigateBackTo(_pickerViewModel);
			OnPageChanged();
			return;
		}
		base.GoBack();
	}

	/// <summary>
	/// Nulling the field after disposing it keeps a repeated Dispose call from disposing the same
	/// object twice.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing) {
			_preProcessingInfo?.Dispose();
			_preProcessingInfo = null;
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Besides a changed package path, a new step is needed when nothing lies ahead or when the
	/// next step is the download or in-progress step. Those steps start their work when created, so
	/// they are rebuilt to run again.
	/// </summary>
	protected override bool NewPageRequired()
	{
		if (CurrentPage.ViewModel == _pickerViewModel) {
			// downloading package file locally
			_currentPackageFilePath = GetDownloadPath(_pickerViewModel.SelectedPackage);
		} else if (CurrentPage.ViewModel == _localViewModel) {
			// local files will have been enumerated through a file picker or drag-and-drop operation
			_currentPackageFilePath = _localViewModel.ImportFilePath;
		}
		// If the chosen package differs from the pre-processed one, for example a different picker
		// selection after going back, the forward history belongs to the old package and must be
		// replaced.
		if (_preProcessingInfo != null && !string.Equals(_currentPackageFilePath, _preProcessingInfo.SourceFilePath, StringComparison.OrdinalIgnoreCase)) {
			return true;
		}
		return
			// next page not yet created
			!_navigationStack.CanNavigateForward ||
			_navigationStack.PeekNextPage() == _downloadViewModel ||
			_navigationStack.PeekNextPage() == _inProgressViewModel;
	}

	protected override WizardPageViewModelBase FactoryNextPage()
	{
		WizardPageViewModelBase nextPage = null;
		if (CurrentPage.ViewModel == _localViewModel) {
			// local import file path was set by the file picker or drag-and-drop operation
			_currentPackageFilePath = _localViewModel.ImportFilePath;
			// The same local file chosen again is not pre-processed a second time, and its
			// existing result is reused.
			if (_preProcessingInfo == null ||
			    !string.Equals(_currentPackageFilePath, _preProcessingInfo.SourceFilePath,
				    StringComparison.OrdinalIgnoreCase)) {
				_preProcessingInfo = _importService.PreProcessPackage(_currentPackageFilePath,
					_localViewModel.ImportFileStreamProvider,
					Editor.PageSet,
					out PageSetVersionValidationResult validationResult);
				// check file validation result
				if (validationResult != PageSetVersionValidationResult.Valid) {
					// On a version validation failure the error is shown on the local step and
					// null is returned instead of a page.
					_localViewModel.SetFileError(validationResult);
					return null;
				}
			}
			nextPage = _pagePickerViewModel = new ImportPagesPickerViewModel(_preProcessingInfo, _importAndLink);
		} else if (CurrentPage.ViewModel == _pickerViewModel) {
			// if the package was already pre-processed, go straight to the page picker
			_currentPackageFilePath = GetDownloadPath(_pickerViewModel.SelectedPackage);
			if (_preProcessingInfo != null && string.Equals(_currentPackageFilePath, _preProcessingInfo.SourceFilePath, StringComparison.OrdinalIgnoreCase)) {
				nextPage = _pagePickerViewModel = new ImportPagesPickerViewModel(_preProcessingInfo, _importAndLink);
			} else {
				// download package file to local folder
				nextPage = _downloadViewModel = new ImportPackageDownloadViewModel(ImportExportType.Pages, false);
				// GoNext runs when the download finishes, and the current step is then the
				// download step, so FactoryNextPage continues in the pre-processing branch below.
				_downloadViewModel.DownloadPackage(_currentPackageFilePath, _pickerViewModel.SelectedPackage.Name,
					_pickerViewModel.SelectedPackage.Id, _pickerViewModel.SelectedPackage.ShareRequestId,
					false,
					onDownloadCompleted: GoNext);
			}
		} else if (CurrentPage.ViewModel == _downloadViewModel) {
			// pre-process the package...
			Stream OpenDownloadedPackage() => _fileStore.OpenRead(_currentPackageFilePath);

			// The local function is passed as the stream provider, so the import service reads the
			// downloaded temporary file at that path.
			_preProcessingInfo = _importService.PreProcessPackage(_currentPackageFilePath,
				OpenDownloadedPackage,
				Editor.PageSet,
				out PageSetVersionValidationResult validationResult);
			// Unlike the local branch, no error is set on any step here; null is simply returned.
			if (validationResult != PageSetVersionValidationResult.Valid) {
				return null;
			}
			nextPage = _pagePickerViewModel = new ImportPagesPickerViewModel(_preProcessingInfo, _importAndLink);
		} else if (CurrentPage.ViewModel == _pagePickerViewModel) {
			// complete the import process
			nextPage = _inProgressViewModel = new ImportPagesInProgressViewModel();
			// The import begins as soon as the final step is created.
			_inProgressViewModel.ImportPages(_preProcessingInfo);
		}
		return nextPage;
	}

	protected override void OnClosing(ModalResult result)
	{
		if (result == ModalResult.Ok) {
			if (_importAndLink) {
				// The selected page is exposed only for an import-and-link wizard that closed with
				// an OK result.
				LinkedPage = _pagePickerViewModel.SelectedPage;
			}
		}
		base.OnClosing(result);
	}

	private string GetDownloadPath(PackageInfoItem packageInfo)
	{
		// The name, id and creation date are concatenated and hashed, so the same package maps to
		// the same temporary path. This lets FactoryNextPage recognize a package already
		// downloaded and pre-processed; for example, a hash of -123 gives "-123.tmp" in the
		// temporary folder.
		var uniqueName = (packageInfo.Name + packageInfo.Id + packageInfo.DateCreated).GetHashCode().ToString();
		return Path.Combine(_appPaths.TempDir, uniqueName + ".tmp");
	}

	private Stream OpenLocalAt() => _fileStore.OpenRead(_currentPackageFilePath);
}
