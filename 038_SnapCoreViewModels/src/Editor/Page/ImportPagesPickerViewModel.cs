/*
 * Implements the wizard page that reviews the pages of a pre-processed package before import. With
 * AllowSelection it also lets the user pick one page to link to. A licensing helper receives the
 * package pages together with ConvertToImportedPageInfo and UpdatePageInfos. It builds the row
 * objects through the converter and hands the resulting list back through UpdatePageInfos. Each
 * row calls back into this class through IImportedPageInfoCallback for its conflict colour and
 * image, and to open a resolution dialog. Next is enabled only while the package state is
 * ReadyToImport and, in selection mode, a page is selected. That state is checked again after the
 * resolution dialog closes. In selection mode, a conflict with the destination's current page is
 * forced to keep the local page. It then gets a warning icon and an alert instead of the
 * resolution dialog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using System.Linq;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor.Page
{
	public class ImportPagesPickerViewModel : WizardPageViewModelBase, IImportedPageInfoCallback
	{
		/// <summary>
		/// Supplies the alert message on request in whatever culture is asked for, rather than
		/// fixing it when the alert is created. The page name fills both placeholders of the
		/// format.
		/// </summary>
		private class ConflictAlertMessageLocalizer : ILocalizedTextProvider
		{
			private readonly string _pageName;

			public ConflictAlertMessageLocalizer(string pageName)
			{
				_pageName = pageName;
			}

			public string GetLocalizedText(CultureInfo? culture = null)
			{
				if (culture == null)
				{
					// With no culture requested, the current UI string culture is used.
					culture = Strings.Culture;
				}
				return string.Format(Localizer.Instance.Localize("PageConflictCannotBeImportedMessageFormat", culture), _pageName, _pageName);
			}
		}

		private readonly IBritezaImage _conflictImage;

		private readonly IBritezaImage _conflictResolvedImage;

		private readonly IBritezaImage _conflictWarningImage;

		private readonly IDialogPresenter _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

		private readonly PageSetLicensingHelper _pageSetLicensingHelper;

		private readonly IPackagePreProcessingInfo _preProcessingInfo;

		/// <summary>
		/// Replaced as a whole by UpdatePageInfos. Its items are disposed with this view model.
		/// </summary>
		private List<ImportedPageInfo> _pageInfos = new List<ImportedPageInfo>();

		/// <summary>
		/// Kept so the close callback can close the same dialog instance it opened.
		/// </summary>
		private AlertDialogViewModel? _conflictAlertViewModel;

		/// <summary>
		/// Kept so the close callback can close the same dialog instance it opened.
		/// </summary>
		private ImportPagesResolveConflictViewModel? _resolveConflictViewModel;

		private ImportedPageInfo? _selectedPage;

		private string? _errorText;

		private ImportPackageDescriptionViewModel? _packageDescriptionViewModel;

		private string? _purchaseButtonText;

		public bool AllowSelection { get; }

		public string PackageName => _preProcessingInfo.TemporaryPackagePageSet.FriendlyName;

		public string PackageDescription { get; }

		public IBritezaImage InfoImage { get; }

		public IReadOnlyList<ImportedPageInfo> PageInfos => _pageInfos;

		public ImportedPageInfo? SelectedPage
		{
			get
			{
				return _selectedPage;
			}
			private set
			{
				if (!object.Equals(_selectedPage, value))
				{
					_selectedPage = value;
					RaisePropertyChanged(nameof(SelectedPage));
				}
			}
		}

		public string? ErrorText
		{
			get
			{
				return _errorText;
			}
			private set
			{
				if (!string.Equals(_errorText, value, StringComparison.Ordinal))
				{
					_errorText = value;
					// ShowErrorText and ShowPurchaseButton are both derived from ErrorText, so
					// they are announced together with it.
					RaisePropertyChanged(nameof(ShowErrorText));
					RaisePropertyChanged(nameof(ShowPurchaseButton));
					RaisePropertyChanged(nameof(ErrorText));
				}
			}
		}

		public bool ShowErrorText => !string.IsNullOrEmpty(ErrorText);

		public ImportPackageDescriptionViewModel? PackageDescriptionViewModel
		{
			get
			{
				return _packageDescriptionViewModel;
			}
			private set
			{
				if (!object.Equals(_packageDescriptionViewModel, value))
				{
					_packageDescriptionViewModel = value;
					RaisePropertyChanged(nameof(PackageDescriptionViewModel));
				}
			}
		}

		public IMvxCommand ShowPackageDescriptionCommand { get; }

		/// <summary>
		/// The purchase button is hidden while any error text is shown, such as the
		/// unresolved-conflicts message.
		/// </summary>
		public bool ShowPurchaseButton => _pageSetLicensingHelper.HasLocks && !ShowErrorText;

		public string? PurchaseButtonText
		{
			get
			{
				return _purchaseButtonText;
			}
			private set
			{
				if (!string.Equals(_purchaseButtonText, value, StringComparison.Ordinal))
				{
					_purchaseButtonText = value;
					RaisePropertyChanged(nameof(PurchaseButtonText));
				}
			}
		}

		public IMvxCommand PurchaseCommand { get; }

		public ImportPagesPickerViewModel(IPackagePreProcessingInfo preProcessingInfo, bool allowSelection)
			: base(allowSelection ? "SelectPageToLinkTo" : "ReviewPageBundleTitle", isLastPage: false)
		{
			_preProcessingInfo = preProcessingInfo;
			AllowSelection = allowSelection;
			IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();
			InfoImage = resourceService.GetImage("info.emf");
			_conflictImage = resourceService.GetImage("conflict_white.emf");
			_conflictResolvedImage = resourceService.GetImage("resolved_white.emf");
			_conflictWarningImage = resourceService.GetImage("warning_white.emf");
			// The helper must exist before UpdateNextEnabled and Localize run. They set ErrorText,
			// which announces ShowPurchaseButton, and that property reads HasLocks.
			_pageSetLicensingHelper = new PageSetLicensingHelper(_preProcessingInfo.Pages, ConvertToImportedPageInfo, UpdatePageInfos);
			// A null or empty package description is replaced by a localized placeholder, so
			// PackageDescription is never empty.
			if (string.IsNullOrEmpty(_preProcessingInfo.TemporaryPackagePageSet.Description))
			{
				PackageDescription = Strings.NoDescriptionAvailable;
			}
			else
			{
				PackageDescription = _preProcessingInfo.TemporaryPackagePageSet.Description;
			}
			ShowPackageDescriptionCommand = new MvxCommand(delegate
			{
				// A non-null PackageDescriptionViewModel represents the open description dialog.
				// CloseDescriptionDialog sets it back to null.
				PackageDescriptionViewModel = new ImportPackageDescriptionViewModel(PackageDescription, CloseDescriptionDialog);
			});
			PurchaseCommand = new MvxAsyncCommand(() => _pageSetLicensingHelper.OnPurchaseCommandAsync());
			UpdateNextEnabled();
			Localize();
		}

		/// <summary>
		/// Null when there is no conflict, red while unresolved, teal once resolved.
		/// </summary>
		public BritezaColor? GetConflictBackgroundColor(ImportedPageInfo pageInfo)
		{
			if (pageInfo.Conflict == null)
			{
				return null;
			}
			if (!pageInfo.Conflict.IsResolved)
			{
				return BritezaColors.Red;
			}
			return BritezaColors.Teal;
		}

		public IBritezaImage? GetConflictImage(ImportedPageInfo pageInfo)
		{
			if (pageInfo.Conflict == null)
			{
				return null;
			}
			// Checked before IsResolved. A current-page conflict is force-resolved, so it would
			// otherwise show the resolved image.
			if (IfCreatingLinkAndIsCurrentPageConflict(pageInfo.Conflict))
			{
				return _conflictWarningImage;
			}
			if (!pageInfo.Conflict.IsResolved)
			{
				return _conflictImage;
			}
			return _conflictResolvedImage;
		}

		public void OpenConflictResolution(ImportedPageInfo pageInfo)
		{
			// Current-page conflicts in link mode cannot be changed, so only an explanatory alert
			// is shown.
			if (!IfCreatingLinkAndIsCurrentPageConflict(pageInfo.Conflict))
			{
				_resolveConflictViewModel = new ImportPagesResolveConflictViewModel(_preProcessingInfo, pageInfo, OnConflictResolutionDialogClosed);
				_dialogPresenter.ShowDialog(new StandardDialogInfo(_resolveConflictViewModel));
			}
			else
			{
				AlertDialogViewModel alertViewModel = new AlertDialogViewModel(new DefaultLocalizedTextProvider("PageConflictAlertTitle"), new ConflictAlertMessageLocalizer(pageInfo.PageName), "GenericOK", null, ConflictAlertViewModelClosed);
				_conflictAlertViewModel = alertViewModel;
				_dialogPresenter.ShowDialog(new StandardDialogInfo(_conflictAlertViewModel));
			}
		}

		public void Select(ImportedPageInfo page)
		{
			// Does nothing in review mode, where no page is chosen.
			if (AllowSelection)
			{
				if (SelectedPage != null)
				{
					// Clears the flag on the previous row so that only one row is marked as
					// selected.
					SelectedPage.IsSelected = false;
				}
				SelectedPage = page;
				SelectedPage.IsSelected = true;
				UpdateNextEnabled();
			}
		}

		public override void Localize()
		{
			base.Localize();
			NextButtonLabel = Strings.ImportTitle;
			// Uses an empty string, not null, when there is no conflict. ShowErrorText tests with
			// IsNullOrEmpty, so both hide the message.
			ErrorText = ((_preProcessingInfo.State == PackageImportState.Conflicted) ? Strings.ResolveConflictsBeforeContinuing : string.Empty);
			PurchaseButtonText = Strings.PurchaseRestoreLicenses;
		}

		protected override void UnconventionalDispose(bool disposing)
		{
			if (disposing)
			{
				foreach (ImportedPageInfo pageInfo in _pageInfos)
				{
					pageInfo.Dispose();
				}
				_pageInfos.Clear();
				_pageSetLicensingHelper?.Dispose();
			}
			base.UnconventionalDispose(disposing);
		}

		private void UpdatePageInfos(IReadOnlyList<LockablePageInfo> pageInfos, bool initialCall)
		{
			// Cast requires every item to be an ImportedPageInfo. This holds for items built by
			// ConvertToImportedPageInfo, and any other type would throw InvalidCastException.
			_pageInfos = pageInfos.Cast<ImportedPageInfo>().ToList();
			RaisePropertyChanged("PageInfos");
			// On the first list only: a package with exactly one page in link mode is selected
			// automatically, so Next can be enabled without a tap.
			if (initialCall && AllowSelection && _pageInfos.Count == 1)
			{
				Select(_pageInfos[0]);
			}
		}

		private LockablePageInfo ConvertToImportedPageInfo(PageInfo pageInfo, ILockablePageInfoCallback callback)
		{
			// A page's conflict is the first whose TheirPage equals this page, or null if none
			// matches.
			IPageConflict? conflict = _preProcessingInfo.Conflicts.FirstOrDefault((IPageConflict c) => c.TheirPage.Equals(pageInfo));
			// Resolved before the row is built, so the row's first colour and image already
			// reflect the forced choice.
			ForceUseMyPageIfNecessary(conflict);
			return new ImportedPageInfo(pageInfo, conflict, this, callback, AllowSelection);
		}

		private void UpdateNextEnabled()
		{
			// Example: in link mode with state ReadyToImport and no selection, Next is off. In
			// review mode the selection is ignored and the state alone decides.
			NextEnabled = _preProcessingInfo.State == PackageImportState.ReadyToImport && (!AllowSelection || SelectedPage != null);
			ErrorText = ((_preProcessingInfo.State == PackageImportState.Conflicted) ? Strings.ResolveConflictsBeforeContinuing : string.Empty);
		}

		private void ConflictAlertViewModelClosed(ModalResult result)
		{
			_dialogPresenter.CloseDialog(_conflictAlertViewModel);
			_conflictAlertViewModel = null;
		}

		private void OnConflictResolutionDialogClosed(ModalResult result)
		{
			_dialogPresenter.CloseDialog(_resolveConflictViewModel);
			_resolveConflictViewModel = null;
			// Resolving a conflict can change the package state, so Next and the error text are
			// recomputed.
			UpdateNextEnabled();
		}

		private void CloseDescriptionDialog()
		{
			PackageDescriptionViewModel = null;
		}

		private void ForceUseMyPageIfNecessary(IPageConflict? conflict)
		{
			if (IfCreatingLinkAndIsCurrentPageConflict(conflict))
			{
				_preProcessingInfo.ResolveConflictUsingMine(conflict);
			}
		}

		/// <summary>
		/// True only in link mode, with a conflict present, when the destination's navigator has a
		/// current page whose unique id equals the conflict's MyPage id. A missing destination,
		/// navigator or current page gives false.
		/// </summary>
		private bool IfCreatingLinkAndIsCurrentPageConflict(IPageConflict? conflict)
		{
			if (conflict != null && AllowSelection)
			{
				Snap.Core.EntityModel.Page? currentPage = _preProcessingInfo.DestinationPageSet?.Navigator?.CurrentPage;
				if (currentPage == null)
				{
					return false;
				}
				if (conflict.MyPage.PageUniqueId == currentPage.UniqueId)
				{
					return true;
				}
			}
			return false;
		}
	}
}
