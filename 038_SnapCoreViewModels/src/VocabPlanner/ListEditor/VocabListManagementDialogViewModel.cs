/*
 * Drives the vocab list management dialog by keeping VocabLists, a collection of
 * VocabListViewModel wrappers, in step with the VocabPlannerService's own list collection, and by
 * sending create, rename, duplicate, delete, copy, share and export actions to the service, the
 * clipboard or child dialogs. The service is not passed in; it arrives through a one-way binding
 * from the PageSet, and each assignment rewires the collection and current-list subscriptions.
 * Selecting a list writes its id to the PageSet, while CurrentList is updated only when the
 * service reports a CurrentVocabList change. Child dialogs live in fields while shown, so their
 * callbacks can close them, and Dispose detaches every subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using MvvmCross.Commands;

using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.VocabPlanner.ListEditor
{
	/// <summary>
	/// Signature of the OnShowOptions event, which ShowOptions raises with the chosen list.
	/// </summary>
	public delegate void ShowOptionsHandler(VocabListViewModel vocabListViewModel);

	// ReSharper disable once InconsistentNaming
	public class VocabListManagementDialogViewModel : ModalViewModel, IVocabListViewModelOwner, ILocalizable, IDisposable
	{
		#region Properties

		/// <summary>
		/// Static, so one resolved clipboard is shared by every instance once the Clipboard
		/// property first runs.
		/// </summary>
		private static IClipboard _clipboard;

		/// <summary>
		/// Built once in the static constructor and reused by every instance's binding context.
		/// </summary>
		private static readonly SimpleOneWayBindingDescription<VocabListManagementDialogViewModel, PageSet> PageSetBindingDescription;
		private readonly IDialogPresenter _dialogPresenter;
		private readonly PageSet _pageSet;

		/// <summary>
		/// Weak subscription to the service's CurrentVocabList notifications; disposed whenever the
		/// service is replaced and in Dispose.
		/// </summary>
		private IDisposable _currentListChangedSubscription;
		/// <summary>
		/// Held while the delete alert is open because its own callback needs this reference to
		/// close it.
		/// </summary>
		private AlertDialogViewModel _deleteListAlertDialogViewModel;
		private ImportLocalVocabListViewModel _importLocalVocabListViewModel;
		/// <summary>
		/// Keeps the PageSet-to-view-model binding alive; Dispose disposes it and clears the field.
		/// </summary>
		private SimpleOneWayBindingContext<VocabListManagementDialogViewModel, PageSet> _pageSetBindingContext;

		/// <summary>
		/// Shared by renaming and naming a new list; the callback reads Text from it and then
		/// closes it, so only one such dialog can be tracked at a time.
		/// </summary>
		private TextEntryDialogViewModel _renameListTextEntryDialogViewModel;

		private VocabPlannerService _vocabPlannerService;

		private static IClipboard Clipboard
		{
			// Resolves IClipboard from the container on first access and caches it in the static
			// field.
			get { return _clipboard ?? (_clipboard = CoreIoc.Provider.Resolve<IClipboard>()); }
		}
		
		public string VocabListFileExtension => ".txt";

		public VocabPlannerService VocabPlannerService
		{
			get { return _vocabPlannerService; }

			set
			{
				if (Equals(_vocabPlannerService, value))
				{
					return;
				}

				// The old service's subscriptions are removed before the field changes, so its
				// events stop reaching this instance.
				_currentListChangedSubscription?.Dispose();
				_currentListChangedSubscription = null;

				// The old service is null on first assignment, and its list collection may also be
				// null.
				if (_vocabPlannerService?.VocabLists != null)
				{
					_vocabPlannerService.VocabLists.CollectionChanged -= OnVocabListsCollectionChanged;
				}
				_vocabPlannerService = value;
				RaisePropertyChanged(() => VocabPlannerService);

				// A null service returns here, so VocabLists and CurrentList keep whatever they
				// held before.
				if (_vocabPlannerService == null)
				{
					return;
				}

				// Rebuilds every wrapper in the service's order; from then on
				// OnVocabListsCollectionChanged keeps the two collections in step.
				VocabLists = new ObservableCollection<VocabListViewModel>(_vocabPlannerService.VocabLists.Select(vl => new VocabListViewModel(this,vl)));
				_vocabPlannerService.VocabLists.CollectionChanged += OnVocabListsCollectionChanged;

				// Subscribes by property name, then runs the handler once so CurrentList reflects
				// the new service straight away.
				_currentListChangedSubscription = _vocabPlannerService.SafeWeakSubscribe<VocabList>(nameof(VocabPlannerService.CurrentVocabList),OnCurrentVocabListChanged);
				OnCurrentVocabListChanged(this,null);
			}
		}

		private ObservableCollection<VocabListViewModel> _vocabLists;

		public ObservableCollection<VocabListViewModel> VocabLists
		{
			get { return _vocabLists; }

			private set
			{
				// Skipping equal values avoids redundant PropertyChanged notifications; the other
				// setters follow the same pattern.
				if (Equals(_vocabLists, value))
				{
					return;
				}

				_vocabLists = value;
				RaisePropertyChanged(() => VocabLists);
			}
		}

		/// <summary>
		/// Non-null only while the create-list chooser is open: CreateVocabList sets it and the
		/// chooser's callback clears it.
		/// </summary>
		private CreateVocabListChooserViewModel _createVocabListChooserViewModel;

		public CreateVocabListChooserViewModel CreateVocabListChooserViewModel
		{
			get { return _createVocabListChooserViewModel; }

			private set
			{
				if (Equals(_createVocabListChooserViewModel, value))
				{
					return;
				}

				_createVocabListChooserViewModel = value;
				RaisePropertyChanged(() => CreateVocabListChooserViewModel);
			}
		}
		
		/// <summary>
		/// Non-null while a share is pending: NativeShareVocabList sets it and the share dialog's
		/// result callback resets it.
		/// </summary>
		private NativeShareDialogViewModel _nativeShareDialogViewModel;

		public NativeShareDialogViewModel NativeShareDialogViewModel
		{
			get
			{
				return _nativeShareDialogViewModel;
			}

			private set
			{
				if (Equals(_nativeShareDialogViewModel, value))
				{
					return;
				}

				_nativeShareDialogViewModel = value;
				RaisePropertyChanged(() => NativeShareDialogViewModel);
			}
		}

		#endregion

		#region Commands

		public IMvxCommand CreateListCommand { get; }

		public IMvxCommand<VocabListViewModel> OptionsCommand { get; }

		public IMvxCommand DoneCommand { get; }

		public IMvxCommand<VocabListViewModel> RenameVocabListCommand { get; }

		public IMvxCommand<VocabListViewModel> DuplicateVocabListCommand { get; }

		public IMvxCommand<VocabListViewModel> CopyVocabListToClipboardCommand { get; }

		public IMvxCommand<VocabListViewModel> NativeShareVocabListCommand { get; }

		public IMvxCommand<VocabListViewModel> DeleteVocabListCommand { get; }

		#endregion

		#region Localized Text

		private string _fileTypeText;

		public string FileTypeText
		{
			get { return _fileTypeText; }

			private set
			{
				if (string.Equals(_fileTypeText, value))
				{
					return;
				}

				_fileTypeText = value;
				RaisePropertyChanged(() => FileTypeText);
			}
		}

		private string _newListText;

		public string NewListText
		{
			get { return _newListText; }

			private set
			{
				if (string.Equals(_newListText, value))
				{
					return;
				}

				_newListText = value;
				RaisePropertyChanged(() => NewListText);
			}
		}

		private string _vocabListsText;

		public string VocabListsText
		{
			get { return _vocabListsText; }

			private set
			{
				if (string.Equals(_vocabListsText, value))
				{
					return;
				}

				_vocabListsText = value;
				RaisePropertyChanged(() => VocabListsText);
			}
		}

		private string _doneText;

		public string DoneText
		{
			get { return _doneText; }

			private set
			{
				if (string.Equals(_doneText, value))
				{
					return;
				}

				_doneText = value;
				RaisePropertyChanged(() => DoneText);
			}
		}
		
		#endregion

		#region Lifetime Management
		
		/// <summary>
		/// Declares the single mapping once per type: the PageSet's VocabPlannerService flows one
		/// way into this view model's VocabPlannerService property.
		/// </summary>
		static VocabListManagementDialogViewModel()
		{
			SimpleOneWayBindingDescription<VocabListManagementDialogViewModel, PageSet> simpleOneWayBindingDescription = new SimpleOneWayBindingDescription<VocabListManagementDialogViewModel, PageSet>();
			simpleOneWayBindingDescription.Add(vm => vm.VocabPlannerService, vps => vps.VocabPlannerService);

			PageSetBindingDescription = simpleOneWayBindingDescription;
		}

		/// <summary>
		/// Whatever ModalResult the dialog closes with, onDone is invoked with no arguments.
		/// </summary>
		public VocabListManagementDialogViewModel(PageSet pageSet, Action onDone) 
			: base(modalResult => onDone())
		{
			_pageSet = pageSet;
			_dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

			#region Initialize Commands

			DoneCommand = new MvxCommand(() => Close(ModalResult.Ok));
			CreateListCommand = new MvxCommand(CreateVocabList);
			RenameVocabListCommand = new MvxCommand<VocabListViewModel>(RenameVocabList);
			DuplicateVocabListCommand = new MvxCommand<VocabListViewModel>(DuplicateVocabList);
			CopyVocabListToClipboardCommand = new MvxCommand<VocabListViewModel>(CopyVocabListToClipboard);
			NativeShareVocabListCommand = new MvxCommand<VocabListViewModel>(NativeShareVocabList);
			DeleteVocabListCommand = new MvxCommand<VocabListViewModel>(DeleteVocabList);

			#endregion

			// Through PageSetBindingDescription, this binding context is what supplies
			// VocabPlannerService from the page set.
			_pageSetBindingContext = new SimpleOneWayBindingContext<VocabListManagementDialogViewModel, PageSet>(this, _pageSet, PageSetBindingDescription, true);

			Localize();
		}

		/// <summary>
		/// Unhooks the collection handler and disposes the binding and the current-list
		/// subscription, nulling both, so a repeated call has nothing left to release.
		/// </summary>
		public void Dispose()
		{
			if (_vocabPlannerService?.VocabLists != null)
			{
				_vocabPlannerService.VocabLists.CollectionChanged -= OnVocabListsCollectionChanged;
			}

			_pageSetBindingContext?.Dispose();
			_pageSetBindingContext = null;
			_currentListChangedSubscription?.Dispose();
			_currentListChangedSubscription = null;

			GC.SuppressFinalize(this);
		}

		#endregion

		#region ILocalizable implementation/helpers

		/// <summary>
		/// Reads the current strings again on each call; every setter raises PropertyChanged only
		/// when the text actually differs.
		/// </summary>
		public void Localize()
		{
			VocabListsText = Strings.VocabFilterVocabLists;
			NewListText = Strings.NewVocabList;
			FileTypeText = Strings.VocabListTitle;
			DoneText = Strings.GenericDone;
		}

		#endregion

		#region CurrentList (one-way-bound to page set)

		private VocabListViewModel _currentList;

		/// <summary>
		/// Assigned only in OnCurrentVocabListChanged, so it follows the service's current list and
		/// not user selection directly.
		/// </summary>
		public VocabListViewModel CurrentList
		{
			get { return _currentList; }

			private set
			{
				if (Equals(_currentList, value))
				{
					return;
				}

				_currentList = value;
				RaisePropertyChanged(() => CurrentList);
			}
		}

		#endregion
		
		#region Command Callbacks

		/// <summary>
		/// Raises OnShowOptions for the view; with no subscriber nothing happens.
		/// </summary>
		public void ShowOptions(VocabListViewModel vocabListViewModel)
		{
			OnShowOptions?.Invoke(vocabListViewModel);
		}

		#endregion

		public event ShowOptionsHandler OnShowOptions;

		/// <summary>
		/// Only the PageSet id changes here; CurrentList moves when the service next reports a
		/// CurrentVocabList change.
		/// </summary>
		public void SelectVocabList(VocabListViewModel vocabListViewModel)
		{
			_pageSet.VocabPlannerCurrentListUniqueId = vocabListViewModel.UniqueId;
		}

		public void CreateVocabList()
		{
			CreateVocabListChooserViewModel = new CreateVocabListChooserViewModel(result =>
			{
				// Read before the next line clears the property, after which the chooser is no
				// longer reachable from this callback.
				VocabListCreationType listCreationType = CreateVocabListChooserViewModel.ListCreationType;
				CreateVocabListChooserViewModel = null;

				if (result == ModalResult.Cancel)
				{
					return;
				}

				// Empty makes an unsaved list with a default name and goes to the naming step;
				// LocalImport opens the import dialog, whose close handler leads to the same step;
				// any other type does nothing.
				if (listCreationType == VocabListCreationType.Empty)
				{
					VocabList list = VocabList.Factory(_pageSet);
					list.Name = Strings.NewVocabList;
					NameAndAddVocabList(list);
				}
				else if (listCreationType == VocabListCreationType.LocalImport)
				{
					_importLocalVocabListViewModel = new ImportLocalVocabListViewModel(_pageSet,OnImportListDialogClosed);
					_dialogPresenter.ShowDialog(new StandardDialogInfo(_importLocalVocabListViewModel,null));
				}
			});
		}

		public void DeleteVocabList(VocabListViewModel vocabListViewModel)
		{
			// The field is set before ShowDialog because the callback closes the dialog through
			// it; only Ok removes the list, and the wrapper goes when the service's collection
			// reports the removal.
			_deleteListAlertDialogViewModel = new AlertDialogViewModel("GenericWarning", "VocabFilterDeleteListWarning", "GenericDelete", "GenericCancel", result =>
			{
				if (result == ModalResult.Ok)
				{
					_vocabPlannerService.RemoveVocabList(vocabListViewModel.VocabList);
				}
				_dialogPresenter.CloseDialog(_deleteListAlertDialogViewModel);
				_deleteListAlertDialogViewModel = null;
			});
			_dialogPresenter.ShowDialog(new StandardDialogInfo(_deleteListAlertDialogViewModel,null));
		}

		public void DuplicateVocabList(VocabListViewModel vocabListViewModel)
		{
			// Only the service is called; any new list reaches VocabLists through the collection's
			// Add notification, which also selects it.
			_vocabPlannerService.DuplicateVocabList(vocabListViewModel.VocabList);
		}

		public void RenameVocabList(VocabListViewModel vocabListViewModel)
		{
			// The name is trimmed when validated and when saved, the dialog starts from the
			// current name, and length is capped at MaxVocabListNameLength.
			_renameListTextEntryDialogViewModel = new TextEntryDialogViewModel("VocabFilterListNameTitle", renameResult =>
			{
				if (renameResult == ModalResult.Ok)
				{
					_vocabPlannerService.RenameVocabList(vocabListViewModel.VocabList, _renameListTextEntryDialogViewModel.Text.Trim());
				}

				_dialogPresenter.CloseDialog(_renameListTextEntryDialogViewModel);
				_renameListTextEntryDialogViewModel = null;
			}, null, null, name => ValidateVocabListName(vocabListViewModel.VocabList, name), seedText: vocabListViewModel.VocabList.Name, maxLength: VocabPlannerService.MaxVocabListNameLength);
			_dialogPresenter.ShowDialog(new StandardDialogInfo(_renameListTextEntryDialogViewModel,null));
		}

		public void ExportVocabListToFile(VocabListViewModel vocabListViewModel, Stream exportStream)
		{
			// The same serialized text is used for export, clipboard copy and native sharing.
			string vocabList = vocabListViewModel.VocabList.Serialize();
			// Disposing the StreamWriter also closes exportStream, so the caller cannot write to
			// it afterwards.
			using (StreamWriter sw = new StreamWriter(exportStream))
			{
				sw.Write(vocabList);
			}
		}

		public void CopyVocabListToClipboard(VocabListViewModel vocabListViewModel)
		{
			string vocabList = vocabListViewModel.VocabList.Serialize();
			Clipboard.CopyText(vocabList);
		}

		public void NativeShareVocabList(VocabListViewModel vocabListViewModel)
		{
			string vocabList = vocabListViewModel.VocabList.Serialize();
			// Only the view model is stored; its result callback clears the property again once
			// sharing finishes.
			NativeShareDialogViewModel = new NativeShareDialogViewModel("ShareVocabListTitle", "ShareVocabListDescription", vocabList, null, null,
				result => { NativeShareDialogViewModel = null; });
		}

		private string ValidateVocabListName(VocabList vocabList, string name)
		{
			name = name?.Trim();

			// The list being named is excluded, so keeping its own name in any casing passes.
			// Example: naming list A " fruits " while list B is "Fruits" trims to "fruits",
			// matches ignoring case, and returns the error.
			if (VocabLists.Any(vlvm => !vlvm.VocabList.Equals(vocabList) && string.Equals(name, vlvm.Name, StringComparison.OrdinalIgnoreCase)))
			{
				return Strings.VocabFilterDuplicateListNameError;
			}

			return null;
		}

		//
		// Inward Event Handlers
		//

		// current vocab list selected here changed in the vocab planner?
		private void OnCurrentVocabListChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			// Matched by UniqueId because the wrappers are separate objects from the service's
			// lists; CurrentList becomes null when no wrapper has that id.
			CurrentList = VocabLists.FirstOrDefault(vl => vl.UniqueId == _vocabPlannerService.CurrentVocabList.UniqueId);
		}

		// new lists or list removed in the vocab planner?
		private void OnVocabListsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only Add and Remove are handled; other actions leave VocabLists unchanged.
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:

					foreach (VocabList vocabList in e.NewItems)
					{
						VocabLists.Add(new VocabListViewModel(this,vocabList));
					}

					// New wrappers are appended, so Last is the final list added, and it is
					// selected through the PageSet.
					SelectVocabList(VocabLists.Last());

					break;
				case NotifyCollectionChangedAction.Remove:

					foreach (VocabList vocabList in e.OldItems)
					{
						// Located by VocabList equality; a removed list that has no wrapper is
						// skipped.
						VocabListViewModel vlvm = VocabLists.FirstOrDefault(vm => vm.VocabList.Equals(vocabList));
						if (vlvm != null)
						{
							VocabLists.Remove(vlvm);
						}
					}
					break;
			}
		}

		// Import list dialog done
		private void OnImportListDialogClosed(ModalResult result)
		{
			// The chosen import is built before the dialog is closed and its field cleared; with
			// nothing selected, vocabList stays null.
			VocabList vocabList = _importLocalVocabListViewModel.SelectedVocabList?.FactoryVocabList();
			_dialogPresenter.CloseDialog(_importLocalVocabListViewModel);
			_importLocalVocabListViewModel = null;
			if (result == ModalResult.Ok)
			{
				NameAndAddVocabList(vocabList);
			}
		}

		/// <summary>
		/// Shows the user a dialog to name a vocab list, then creates that vocab list.
		/// </summary>
		/// <param name="vocabList">The vocab list to be saved after the user has named it.</param>
		private void NameAndAddVocabList(VocabList vocabList)
		{
			// The validator checks against every existing list except this unsaved one; on Ok the
			// service builds a new list from the trimmed name and the entry texts only, so
			// vocabList itself is not added.
			_renameListTextEntryDialogViewModel = new TextEntryDialogViewModel("VocabFilterListNameTitle", renameResult =>
			{
				if (renameResult == ModalResult.Ok)
				{
					_vocabPlannerService.AddVocabList(_renameListTextEntryDialogViewModel.Text.Trim(), vocabList.Entries.Select(e => e.Text));
				}

				_dialogPresenter.CloseDialog(_renameListTextEntryDialogViewModel);
				_renameListTextEntryDialogViewModel = null;
			}, null, null, name => ValidateVocabListName(vocabList, name), seedText: vocabList.Name, maxLength: VocabPlannerService.MaxVocabListNameLength);
			_dialogPresenter.ShowDialog(new StandardDialogInfo(_renameListTextEntryDialogViewModel,null));
		}
	}
}
