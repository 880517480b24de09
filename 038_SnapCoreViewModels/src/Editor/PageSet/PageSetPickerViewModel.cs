/*
 * Keeps a name-sorted, observable list of the current user's page sets and runs the dialogs for
 * creating, downloading, editing, deleting, saving and sharing them. Each page set is wrapped in a
 * PageSetItemInfo that gets this object as its callback, so per-item requests such as
 * RequestDelete or RequestShare come back here. The list follows the user's PageSets collection
 * through CollectionChanged, and sync state is refreshed from the user's SyncPermissionsCache and
 * from login-state events. Each dialog view model is kept in a field until its close callback has
 * acted on the result, closed it and cleared the field. The constructor subscribes to the user's
 * events and Dispose unsubscribes from them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Tts;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.ImportExport;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    public delegate void OnOpenSymbolPickerCallback(PageSetItemInfo pageSetItemInfo);

    /// <summary>
    /// Implements the ViewModel for the page set selection UI
    /// </summary>
    public class PageSetPickerViewModel : PropertyViewModel<IPageSetDescriptor>, IEditorViewModel, IPageSetItemCallback
    {
        /// <summary>
        /// Resolved when the field is initialised, before the constructor body runs; background
        /// tasks started with FireAndForget report their faults through it.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<PageSetPickerViewModel>>();

        private readonly IDialogPresenter _dialogPresenter;
        private readonly ILocalizedTextProvider _parentTitleTextProvider;
        /// <summary>
        /// Plain and shared cloud icons; GetSyncImage picks between them from the login flag and
        /// the permissions cache.
        /// </summary>
        private readonly IBritezaImage _syncImage;
        private readonly IBritezaImage _syncSharedImage;
        private readonly ILocalizedTextProvider _titleTextProvider;
        /// <summary>
        /// Kept while the wizard is open so its close callback can read the selected page set, the
        /// new name and the temp-file flag.
        /// </summary>
        private CreatePageSetWizardViewModel _createPageSetWizardViewModel;

        /// <summary>
        /// Set together with _pageSetPendingDeleteConfirmation by RequestDelete;
        /// OnDeleteConfirmationClosed clears both, whatever the result.
        /// </summary>
        private AlertDialogViewModel _deletePageSetConfirmationDialogViewModel;
        private PageSetDescriptorEditorDialogViewModel _descriptorEditorDialogViewModel;
        private DownloadPageSetWizardViewModel _downloadPageSetWizardViewModel;
        private ExportPageSetWizardViewModel _exportPageSetWizardViewModel;
        /// <summary>
        /// Each login or cache refresh stores a new source here, replacing the previous one;
        /// Dispose cancels whichever source is current at that time.
        /// </summary>
        private CancellationTokenSource _quadaDorCancellationTokenSource;
        /// <summary>
        /// Backing list behind PageSetItems. It must stay the same instance for the object's whole
        /// life, because the read-only wrapper is bound to it once in the constructor.
        /// </summary>
        private ObservableCollection<PageSetItemInfo> _pageSetItems;
        private PageSetItemInfo _pageSetPendingDeleteConfirmation;
        private AlertDialogViewModel _powerUserLinkPageSetErrorDialogViewModel;
        /// <summary>
        /// Starts true when a stored email address exists and is then tracked from login events; it
        /// controls sync icons, sync text, the error state and whether the sync-info dialog offers
        /// sign-in.
        /// </summary>
        private bool _userHasLoginCredentials;
        private string _titleText;
        private string _parentTitleText;
        private string _createPageSetText;
        private string _downloadPageSetText;
        private string _deleteText;
        /// <summary>
        /// Non-null only while a destination chooser is open; its close handler reads the chooser
        /// and then sets the property back to null.
        /// </summary>
        private ExportPackageDestinationChooserViewModel _saveDestinationChooserViewModel;
        private ExportPackageDestinationChooserViewModel _shareDestinationChooserViewModel;
        private PageSetDescriptionDialogViewModel _syncInfoViewModel;
        private IPageSetEditor _editor;

        /// <summary>
        /// Initializes a new instance of the <see cref="PageSetPickerViewModel"/> class.
        /// </summary>
        /// <param name="editor">The user page set editor</param>
        /// <param name="ownerInstance">The owner instance of the property view model</param>
        /// <param name="propertyName">The name of the property on the owner instance</param>
        /// <param name="parentTitleTextProvider">The parent title text provider</param>
        public PageSetPickerViewModel(IPageSetEditor editor, object ownerInstance, string propertyName, ILocalizedTextProvider parentTitleTextProvider)
            : base(ownerInstance, propertyName)
        {
            // Assigned first because CurrentUser is read through Editor.PageSet.User, and every
            // later step uses CurrentUser.
            Editor = editor;
            _parentTitleTextProvider = parentTitleTextProvider;

            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            // The title shows the user's friendly name through the "UsersPageSetsFormat" string.
            _titleTextProvider = new UsersPageSetsTextLocalizer(CurrentUser.Descriptor);

            // Login is assumed from the stored email setting until the first login-state event
            // arrives.
            _userHasLoginCredentials = !string.IsNullOrEmpty(CurrentUser.Settings.MyTbdEmailAddress);
            CurrentUser.LoginStateChanged += OnUserLoginStateChanged;

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            EditImage = resourceService.GetImage("edit.emf");
            SaveImage = resourceService.GetImage("save.emf");
            // Right-to-left layouts get the mirrored share icon.
            ShareImage = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft ?
                resourceService.GetImage("share_black_rtl.emf") :
                resourceService.GetImage("share_black.emf");
            _syncImage = resourceService.GetImage("cloud_teal.emf");
            _syncSharedImage = resourceService.GetImage("cloud_shared_teal.emf");
            CheckmarkImage = resourceService.GetImage("checkmark_teal.emf");

            // Subscribed before InitializePageSetItems starts its cache refresh, so permission
            // updates from that refresh reach OnSyncPermissionsUpdated.
            CurrentUser.SyncPermissionsCache.PermissionsUpdated += OnSyncPermissionsUpdated;
            InitializePageSetItems();
            // The wrapper is bound to this exact _pageSetItems instance, so later changes must
            // edit that collection and never assign a new one.
            PageSetItems = new ReadOnlyObservableCollection<PageSetItemInfo>(_pageSetItems);
            ((INotifyCollectionChanged)CurrentUser.PageSets).CollectionChanged += OnPageSetsChanged;

            // The wizard is stored in a field so OnCreatePageSetWizardDialogClosed can read what
            // the user chose.
            CreatePageSetCommand = new MvxCommand(() =>
            {
                _createPageSetWizardViewModel = new CreatePageSetWizardViewModel(Editor, OnCreatePageSetWizardDialogClosed);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_createPageSetWizardViewModel));
            });

            // The download wizard opens only after LoginUser returns true; when it returns false,
            // the command does nothing.
            DownloadPageSetCommand = new MvxAsyncCommand(async () =>
            {
                if (await LoginUser())
                {
                    _downloadPageSetWizardViewModel = new DownloadPageSetWizardViewModel(
                                                                                         Editor,
                                                                                         OnDownloadPageSetWizardDialogClosed);
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_downloadPageSetWizardViewModel));
                }
            });

            // Fills the text properties once at construction; Localize can be called again later
            // to refresh them.
            Localize();
        }

        /// <summary>
        /// Convenience overload that turns a string key into a DefaultLocalizedTextProvider for the
        /// parent title.
        /// </summary>
        public PageSetPickerViewModel(IPageSetEditor editor, object ownerInstance, string propertyName, string parentTitleKey)
            : this(editor, ownerInstance, propertyName, new DefaultLocalizedTextProvider(parentTitleKey))
        {
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Event handlers and child objects are released only on the disposing path.
            if (disposing)
            {
                // Cancels a login or cache refresh that may still be running, so it does not
                // continue after disposal.
                _quadaDorCancellationTokenSource?.Cancel();
                _quadaDorCancellationTokenSource = null;

                // Each item wrapper is disposed before the handlers that keep the list up to date
                // are removed.
                foreach (var pageSetItem in _pageSetItems)
                {
                    pageSetItem.Dispose();
                }

                CurrentUser.SyncPermissionsCache.PermissionsUpdated -= OnSyncPermissionsUpdated;
                CurrentUser.LoginStateChanged -= OnUserLoginStateChanged;
                ((INotifyCollectionChanged)CurrentUser.PageSets).CollectionChanged -= OnPageSetsChanged;

                _exportPageSetWizardViewModel?.Dispose();
                _exportPageSetWizardViewModel = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds one item per page set and sorts them with OrderBy and the default string
        /// comparer. Items added later are placed by InsertIntoSortedCollection, which compares
        /// with CurrentCultureIgnoreCase.
        /// </summary>
        private void InitializePageSetItems()
        {
            var pageSetInfoList = new List<PageSetItemInfo>();
            foreach (var service in CurrentUser.PageSets)
            {
                pageSetInfoList.Add(new PageSetItemInfo(service, this));
            }

            _pageSetItems = new ObservableCollection<PageSetItemInfo>(
                pageSetInfoList.OrderBy(info => info.Descriptor.FriendlyName));

            // The returned task is not awaited; its results reach the items through the
            // PermissionsUpdated event.
            CurrentUser.UpdateSyncPermissionsCacheAsync();
        }

        /// <summary>
        /// When the result is Ok, installs the chosen page set under the new name, then starts
        /// voice assignment and symbol-set download in the background with faults logged. The
        /// dialog is closed and the field cleared for every result.
        /// </summary>
        private void OnCreatePageSetWizardDialogClosed(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                // Bundled page sets are passed with splatToDisk set to true; the fourth argument
                // passed to InstallPageSet is the negation of PageSetIsTempFile.
                bool splatToDisk = CoreIoc.Provider.Resolve<IBundledPageSetService>().IsBundledPageSet(_createPageSetWizardViewModel.SelectedPageSet);

                var descriptor = CurrentUser.InstallPageSet(
                    _createPageSetWizardViewModel.SelectedPageSet,
                    _createPageSetWizardViewModel.NewPageSetName,
                    splatToDisk,
                    !_createPageSetWizardViewModel.PageSetIsTempFile);

                // Voice assignment and symbol download both run in the background, so this
                // callback returns without waiting for either to finish.
                CoreIoc.Provider.Resolve<ISnapSas>()
                       .AssignLanguageSpecificVoicesAsync(descriptor, CurrentUser)
                       .FireAndForget(_logger);

                SymbolSetHelper.DownloadRelevantSymbolSetsAsync(descriptor)
                               .FireAndForget(_logger);
            }

            // Cancel and Ok both reach this point, so the wizard is always closed and released.
            _dialogPresenter.CloseDialog(_createPageSetWizardViewModel);
            _createPageSetWizardViewModel = null;
        }

        /// <summary>
        /// A synced page set is added to the user with AddPageSet. Any other download is installed
        /// under the new name, with both flags false. Either way, background voice and symbol work
        /// follows.
        /// </summary>
        private void OnDownloadPageSetWizardDialogClosed(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                IPageSetDescriptor pageSetDescriptor;

                if (!_downloadPageSetWizardViewModel.IsSyncedPageSet)
                {
                    pageSetDescriptor = CurrentUser.InstallPageSet(
                        _downloadPageSetWizardViewModel.SelectedPageSet,
                        _downloadPageSetWizardViewModel.NewPageSetName,
                        false,
                        false);
                }
                else
                {
                    pageSetDescriptor = CurrentUser.AddPageSet(_downloadPageSetWizardViewModel.SelectedPageSet);
                }

                CoreIoc.Provider.Resolve<ISnapSas>()
                       .AssignLanguageSpecificVoicesAsync(pageSetDescriptor, CurrentUser)
                       .FireAndForget(_logger);

                SymbolSetHelper.DownloadRelevantSymbolSetsAsync(pageSetDescriptor)
                               .FireAndForget(_logger);
            }

            _dialogPresenter.CloseDialog(_downloadPageSetWizardViewModel);
            _downloadPageSetWizardViewModel = null;
        }

        /// <summary>
        /// A page set whose file path does not contain the user data directory is handed to
        /// PowerUserUnlinkPageSet. Any other page set is deleted with DeletePageSet. Contains is a
        /// case-sensitive substring test.
        /// </summary>
        private void OnDeleteConfirmationClosed(ModalResult result)
        {
            if (result == ModalResult.Ok && _pageSetPendingDeleteConfirmation != null)
            {
                var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
                if (!_pageSetPendingDeleteConfirmation.Descriptor.FilePath.Contains(appPaths.UserDataDir))
                {
                    CurrentUser.PowerUserUnlinkPageSet(_pageSetPendingDeleteConfirmation.Descriptor);
                }
                else
                {
                    CurrentUser.DeletePageSet(_pageSetPendingDeleteConfirmation.Descriptor);
                }
            }

            // Runs for every result, so a cancelled confirmation also forgets the pending item.
            _dialogPresenter.CloseDialog(_deletePageSetConfirmationDialogViewModel);
            _deletePageSetConfirmationDialogViewModel = null;
            _pageSetPendingDeleteConfirmation = null;
        }

        /// <summary>
        /// Mirrors changes to CurrentUser.PageSets into _pageSetItems. Added items are placed by
        /// name, removed ones are found by descriptor equality, and replacements are removed and
        /// then reinserted by name.
        /// </summary>
        private void OnPageSetsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each new descriptor is placed separately, so a batch of several added page
                    // sets still ends up in name order.
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        var pageSetInfo = new PageSetItemInfo((IPageSetDescriptor)e.NewItems[i], this);
                        InsertIntoSortedCollection(pageSetInfo);
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    // FindIndexOf returns -1 when no item matches, and RemoveAt(-1) throws, so
                    // every removed descriptor must already be present in the list.
                    foreach (IPageSetDescriptor oldPageSetDescriptor in e.OldItems.Cast<IPageSetDescriptor>())
                    {
                        var index = FindIndexOf(oldPageSetDescriptor);
                        _pageSetItems.RemoveAt(index);
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    // On Reset, the wrappers are disposed and the list cleared in place, which
                    // keeps the PageSetItems wrapper bound to it.
                    foreach (var pageSetItem in _pageSetItems)
                    {
                        pageSetItem.Dispose();
                    }

                    _pageSetItems.Clear();
                    break;

                case NotifyCollectionChangedAction.Replace:
                    // Old and new items are paired by index. The replacement is reinserted by name
                    // rather than at the old slot, so its position can change.
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        var oldPageSetDescriptor = (IPageSetDescriptor)e.OldItems[i];
                        var index = FindIndexOf(oldPageSetDescriptor);
                        _pageSetItems.RemoveAt(index);

                        var pageSetInfo = new PageSetItemInfo((IPageSetDescriptor)e.NewItems[i], this);
                        InsertIntoSortedCollection(pageSetInfo);
                    }

                    break;
            }
        }

        /// <summary>
        /// Linear search using the descriptor's Equals; returns -1 when nothing matches.
        /// </summary>
        private int FindIndexOf(IPageSetDescriptor pageSet)
        {
            for (var i = 0; i < _pageSetItems.Count; ++i)
            {
                if (_pageSetItems[i].Descriptor.Equals(pageSet))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Inserts before the first item whose name compares greater than or equal to the new name,
        /// ignoring case in the current culture. Example: with "Apple" and "Cherry", inserting
        /// "banana" stops at index 1. An empty list gives index 0, and a name after every other
        /// name is appended at Count.
        /// </summary>
        private void InsertIntoSortedCollection(PageSetItemInfo pageSetInfo)
        {
            var i = 0;
            for (; i < _pageSetItems.Count; ++i)
            {
                if (string.Compare(_pageSetItems[i].Descriptor.FriendlyName, pageSetInfo.Descriptor.FriendlyName, StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    break;
                }
            }

            _pageSetItems.Insert(i, pageSetInfo);
        }

        /// <summary>
        /// Only Ok writes the edited name and description back through the user; the dialog is
        /// closed for every result.
        /// </summary>
        private void OnPageSetDescriptorEditorClosed(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                CurrentUser.UpdatePageSetFriendlyNameAndDescription(
                    _descriptorEditorDialogViewModel.Descriptor,
                    _descriptorEditorDialogViewModel.Name,
                    _descriptorEditorDialogViewModel.Description);
            }

            _dialogPresenter.CloseDialog(_descriptorEditorDialogViewModel);
            _descriptorEditorDialogViewModel = null;
        }

        /// <summary>
        /// The chooser is copied to a local and the property is cleared before any await, so the
        /// view drops the chooser while sign-in and the wizard proceed from the copy.
        /// </summary>
        private async void OnSavePageSetDestinationChooserClosed(ModalResult result)
        {
            var destinationChooser = SaveDestinationChooserViewModel;
            SaveDestinationChooserViewModel = null;

            if (destinationChooser != null && result == ModalResult.Ok)
            {
                var destination = destinationChooser.Destination;

                // Local skips sign-in because of the short-circuit. MyTobiiPeltemex, the only
                // other save destination, requires a successful login before the export wizard
                // opens.
                if (destination == ExportDestination.Local ||
                    await LoginUser())
                {
                    // Stored in a field so OnExportPageSetWizardClosed can read PageSetToExport
                    // and Dispose can dispose the wizard.
                    _exportPageSetWizardViewModel = new ExportPageSetWizardViewModel(
                                                                                     Editor,
                                                                                     destinationChooser.PageSet,
                                                                                     destination,
                                                                                     OnExportPageSetWizardClosed);
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_exportPageSetWizardViewModel));
                }
            }
        }

        /// <summary>
        /// Every share destination goes through LoginUser first; the export wizard opens only when
        /// login returns true.
        /// </summary>
        private async void OnSharePageSetDestinationChooserClosed(ModalResult result)
        {
            var destinationChooser = ShareDestinationChooserViewModel;
            ShareDestinationChooserViewModel = null;

            if (destinationChooser != null && result == ModalResult.Ok)
            {
                var destination = destinationChooser.Destination;

                if (await LoginUser())
                {
                    _exportPageSetWizardViewModel = new ExportPageSetWizardViewModel(
                                                                                     Editor,
                                                                                     destinationChooser.PageSet,
                                                                                     destination,
                                                                                     OnExportPageSetWizardClosed);
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_exportPageSetWizardViewModel));
                }
            }
        }

        /// <summary>
        /// Refreshes the cached permissions of the exported page set whatever the result, then
        /// closes the wizard. The null check makes a repeated close call do nothing.
        /// </summary>
        private void OnExportPageSetWizardClosed(ModalResult result)
        {
            if (_exportPageSetWizardViewModel != null)
            {
                CurrentUser.UpdateSyncPermissionsCacheAsync(
                    _exportPageSetWizardViewModel.PageSetToExport.UniqueId);

                _dialogPresenter.CloseDialog(_exportPageSetWizardViewModel);
                _exportPageSetWizardViewModel = null;
            }
        }

        private void OnSyncPermissionsUpdated(Guid pageSetId, SyncPermissionsInfo permissionsInfo)
        {
            // Matches on UniqueId; an update for a page set not in the list is ignored.
            var pageSetItem = _pageSetItems.FirstOrDefault(item => item.Descriptor.UniqueId == pageSetId);
            pageSetItem?.UpdateSyncInfo();
        }

        private void OnUserLoginStateChanged(IUser user, QuadaDorLoginToken loginToken)
        {
            // A null token means the user is logged out.
            _userHasLoginCredentials = loginToken != null;

            // The login event is subscribed before _pageSetItems is built, so an event raised in
            // that gap only updates the flag.
            if (_pageSetItems != null)
            {
                if (loginToken != null)
                {
                    // A new source replaces the stored one so that Dispose can cancel this
                    // refresh.
                    _quadaDorCancellationTokenSource = new CancellationTokenSource();

                    // The continuation runs UpdateAllSyncInfo whatever the outcome of the refresh,
                    // including failure or cancellation, on the main thread.
                    user.UpdateSyncPermissionsCacheAsync(_quadaDorCancellationTokenSource.Token)
                        .ContinueWith(_ => InvokeOnMainThread(UpdateAllSyncInfo));
                }
                else
                {
                    // On logout there is nothing to fetch, so items redraw straight away from the
                    // cleared flag.
                    UpdateAllSyncInfo();
                }
            }
        }

        /// <summary>
        /// Asks every item to recompute its sync display; the items call back into GetSyncImage and
        /// GetSyncInfoText.
        /// </summary>
        private void UpdateAllSyncInfo()
        {
            foreach (var item in _pageSetItems)
            {
                item.UpdateSyncInfo();
            }
        }

        /// <summary>
        /// Stores a new cancellation source, then runs EnsureUserLoggedIn through
        /// QuadaDor.TryOperation. The lambda reads the field when it runs, so it uses the latest
        /// stored source. The returned bool gates the download, save and share flows.
        /// </summary>
        private async Task<bool> LoginUser()
        {
            var user = Editor.PageSet.User;
            _quadaDorCancellationTokenSource = new CancellationTokenSource();

            var either = await QuadaDor.TryOperation(() =>
                                                 {
                                                     return user.EnsureUserLoggedIn(_quadaDorCancellationTokenSource.Token);
                                                 });

            return either.Value;
        }

        /// <summary>
        /// After a successful login, starts another refresh with its own source and waits for the
        /// permissions cache to finish updating.
        /// </summary>
        private async Task LoginUserAndUpdateCache()
        {
            if (await LoginUser())
            {
                _quadaDorCancellationTokenSource = new CancellationTokenSource();
                await CurrentUser.UpdateSyncPermissionsCacheAsync(_quadaDorCancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Computed from Editor on each read, which is why the Editor setter also raises a change
        /// notification for CurrentUser.
        /// </summary>
        public IUser CurrentUser => Editor.PageSet.User;

        public IBritezaImage EditImage { get; }

        public IBritezaImage SaveImage { get; }

        public IBritezaImage ShareImage { get; }

        /// <summary>
        /// Without login credentials this always returns the plain icon. The shared icon is
        /// returned only when the user is logged in and the cache marks the page set as shared.
        /// </summary>
        public IBritezaImage GetSyncImage(IPageSetDescriptor pageSetDescriptor)
        {
            if (!_userHasLoginCredentials)
            {
                return _syncImage;
            }

            if (CurrentUser.SyncPermissionsCache.IsShared(pageSetDescriptor.UniqueId))
            {
                return _syncSharedImage;
            }

            return _syncImage;
        }

        public IBritezaImage CheckmarkImage { get; }

        public IMvxCommand CreatePageSetCommand { get; }

        public IMvxCommand DownloadPageSetCommand { get; }

        /// <summary>
        /// Like the other text properties, the setter skips the change notification when the new
        /// string is ordinally equal to the current one.
        /// </summary>
        public string TitleText
        {
            get => _titleText;
            private set
            {
                if (string.Equals(_titleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _titleText = value;
                RaisePropertyChanged(() => TitleText);
            }
        }

        public string ParentTitleText
        {
            get => _parentTitleText;
            private set
            {
                if (string.Equals(_parentTitleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _parentTitleText = value;
                RaisePropertyChanged(() => ParentTitleText);
            }
        }

        public string CreatePageSetText
        {
            get => _createPageSetText;
            private set
            {
                if (string.Equals(_createPageSetText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _createPageSetText = value;
                RaisePropertyChanged(() => CreatePageSetText);
            }
        }

        public string DownloadPageSetText
        {
            get => _downloadPageSetText;
            private set
            {
                if (string.Equals(_downloadPageSetText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _downloadPageSetText = value;
                RaisePropertyChanged(() => DownloadPageSetText);
            }
        }

        public string DeleteText
        {
            get => _deleteText;
            private set
            {
                if (string.Equals(_deleteText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _deleteText = value;
                RaisePropertyChanged(() => DeleteText);
            }
        }

        /// <summary>
        /// Read-only view over _pageSetItems, so consumers cannot change the list directly.
        /// </summary>
        public ReadOnlyObservableCollection<PageSetItemInfo> PageSetItems { get; }

        public ExportPackageDestinationChooserViewModel SaveDestinationChooserViewModel
        {
            get => _saveDestinationChooserViewModel;
            private set
            {
                if (Equals(_saveDestinationChooserViewModel, value))
                {
                    return;
                }

                _saveDestinationChooserViewModel = value;
                RaisePropertyChanged(() => SaveDestinationChooserViewModel);
            }
        }

        public ExportPackageDestinationChooserViewModel ShareDestinationChooserViewModel
        {
            get => _shareDestinationChooserViewModel;
            private set
            {
                if (Equals(_shareDestinationChooserViewModel, value))
                {
                    return;
                }

                _shareDestinationChooserViewModel = value;
                RaisePropertyChanged(() => ShareDestinationChooserViewModel);
            }
        }

        /// <summary>
        /// Non-null while the sync-info dialog is shown; its dismiss action and its sign-in action
        /// both set it back to null.
        /// </summary>
        public PageSetDescriptionDialogViewModel SyncInfoViewModel
        {
            get => _syncInfoViewModel;
            private set
            {
                if (Equals(_syncInfoViewModel, value))
                {
                    return;
                }

                _syncInfoViewModel = value;
                RaisePropertyChanged(() => SyncInfoViewModel);
            }
        }

        /// <summary>
        /// Each call reads the providers and resource strings again; the setters raise
        /// notifications only for texts that actually changed.
        /// </summary>
        public void Localize()
        {
            TitleText = _titleTextProvider.GetLocalizedText();
            ParentTitleText = _parentTitleTextProvider.GetLocalizedText();
            CreatePageSetText = Strings.CreatePageSet;
            DownloadPageSetText = Strings.DownloadPageSet;
            DeleteText = Strings.GenericDelete;
        }

        /// <summary>
        /// Reads the user's friendly name on every call, so a rename appears at the next Localize.
        /// A null culture falls back to Strings.Culture.
        /// </summary>
        private class UsersPageSetsTextLocalizer : ILocalizedTextProvider
        {
            private readonly IUserDescriptor _user;

            public UsersPageSetsTextLocalizer(IUserDescriptor user)
            {
                _user = user;
            }

            public string GetLocalizedText(CultureInfo culture = null)
            {
                if (culture == null)
                {
                    culture = Strings.Culture;
                }

                return string.Format(Localizer.Instance.Localize("UsersPageSetsFormat", culture), _user.FriendlyName);
            }
        }

        /// <summary>
        /// The page set title is captured when the object is built; only the format string is
        /// looked up again for each culture.
        /// </summary>
        private class DeletePageSetConfirmationMessageLocalizer : ILocalizedTextProvider
        {
            private readonly string _pageSetTitle;

            public DeletePageSetConfirmationMessageLocalizer(string pageSetTitle)
            {
                _pageSetTitle = pageSetTitle;
            }

            public string GetLocalizedText(CultureInfo culture = null)
            {
                if (culture == null)
                {
                    culture = Strings.Culture;
                }

                return string.Format(Localizer.Instance.Localize("DeletePageSetConfirmationMessageFormat", culture), _pageSetTitle);
            }
        }

        /// <summary>
        /// Changing the editor can change CurrentUser, so both notifications are raised; event
        /// subscriptions made in the constructor are not moved to the new user.
        /// </summary>
        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }

                _editor = value;
                RaisePropertyChanged(() => CurrentUser);
                RaisePropertyChanged(() => Editor);
            }
        }

        /// <summary>
        /// Remembers the item until the confirmation closes; the strings passed in are localization
        /// keys for the title and the two buttons.
        /// </summary>
        public void RequestDelete(PageSetItemInfo pageSetItem)
        {
            _pageSetPendingDeleteConfirmation = pageSetItem;

            _deletePageSetConfirmationDialogViewModel = new AlertDialogViewModel(
                                                                                 new DefaultLocalizedTextProvider("DeletePageSetConfirmationTitle"),
                                                                                 new DeletePageSetConfirmationMessageLocalizer(pageSetItem.Title),
                                                                                 "GenericDelete",
                                                                                 "GenericCancel",
                                                                                 OnDeleteConfirmationClosed);

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_deletePageSetConfirmationDialogViewModel));
        }

        /// <summary>
        /// The dialog edits this descriptor, and OnPageSetDescriptorEditorClosed applies the new
        /// name and description only on Ok.
        /// </summary>
        public void RequestEdit(IPageSetDescriptor pageSetDescriptor)
        {
            _descriptorEditorDialogViewModel =
                new PageSetDescriptorEditorDialogViewModel(pageSetDescriptor, OnPageSetDescriptorEditorClosed);

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_descriptorEditorDialogViewModel));
        }

        /// <summary>
        /// Save always offers both destinations in this order; setting the property opens the
        /// chooser, and its callback continues the flow.
        /// </summary>
        public void RequestSave(IPageSetDescriptor pageSetDescriptor)
        {
            var destinations =
                new[]
                {
                    ExportDestination.MyTobiiPeltemex,
                    ExportDestination.Local
                };

            SaveDestinationChooserViewModel =
                new ExportPackageDestinationChooserViewModel(
                                                             pageSetDescriptor,
                                                             destinations,
                                                             OnSavePageSetDestinationChooserClosed);
        }

        /// <summary>
        /// ShareSync is offered for page sets that are not synced or that this user owns. A synced
        /// page set owned by someone else gets only Share.
        /// </summary>
        public void RequestShare(IPageSetDescriptor pageSetDescriptor)
        {
            ExportDestination[] destinations;

            if (!IsSynced(pageSetDescriptor) ||
                CurrentUser.SyncPermissionsCache.IsOwner(pageSetDescriptor.UniqueId))
            {
                destinations =
                    new[]
                    {
                        ExportDestination.Share,
                        ExportDestination.ShareSync
                    };
            }
            else
            {
                destinations =
                    new[]
                    {
                        ExportDestination.Share,
                    };
            }

            ShareDestinationChooserViewModel =
                new ExportPackageDestinationChooserViewModel(
                                                             pageSetDescriptor,
                                                             destinations,
                                                             OnSharePageSetDestinationChooserClosed);
        }

        public bool IsSynced(IPageSetDescriptor pageSetDescriptor)
        {
            return CurrentUser.SyncPermissionsCache.IsSynced(pageSetDescriptor.UniqueId);
        }

        /// <summary>
        /// Returns null for the owner; otherwise returns the owner's email address from the cache.
        /// </summary>
        public string GetSyncOwnerEmailIfNotOwner(IPageSetDescriptor pageSetDescriptor)
        {
            if (CurrentUser.SyncPermissionsCache.IsOwner(pageSetDescriptor.UniqueId))
            {
                return null;
            }

            return CurrentUser.SyncPermissionsCache.GetOwnerEmailAddress(pageSetDescriptor.UniqueId);
        }

        /// <summary>
        /// The sign-in action is passed only when no credentials are known; it closes the dialog
        /// first and then logs in and refreshes the cache in the background. The text shown is the
        /// item's SyncInfoText at the time the dialog opens.
        /// </summary>
        public void RequestShowSyncInfo(PageSetItemInfo pageSetItem)
        {
            Action signIntoQuadaDorAction = null;

            if (!_userHasLoginCredentials)
            {
                signIntoQuadaDorAction = () =>
                                      {
                                          SyncInfoViewModel = null;
                                          LoginUserAndUpdateCache().FireAndForget(_logger);
                                      };
            }

            SyncInfoViewModel = new PageSetDescriptionDialogViewModel(
                pageSetItem.Descriptor,
                pageSetItem.SyncInfoText,
                () => SyncInfoViewModel = null,
                signIntoQuadaDorAction);
        }

        /// <summary>
        /// Checks are made in order: not synced gives null, then logged out, then unauthorized,
        /// then owner, then non-owner. An owner with no permission entries gets the owner text.
        /// With two entries, their emails are joined as "first, second" into the share format.
        /// </summary>
        public string GetSyncInfoText(IPageSetDescriptor pageSetDescriptor)
        {
            if (!IsSynced(pageSetDescriptor))
            {
                return null;
            }

            if (!_userHasLoginCredentials)
            {
                return Strings.LoginToUpdateSyncStatus;
            }

            if (!CurrentUser.SyncPermissionsCache.IsAuthorized(pageSetDescriptor.UniqueId))
            {
                return Strings.SyncError_DocumentForbidden;
            }

            if (CurrentUser.SyncPermissionsCache.IsOwner(pageSetDescriptor.UniqueId))
            {
                var permissions = CurrentUser.SyncPermissionsCache.GetSyncPermissions(pageSetDescriptor.UniqueId);

                if (permissions == null || permissions.Count == 0)
                {
                    return Strings.PageSetSyncOwnerInfo;
                }
                else
                {
                    var emailAddresses = permissions.Select(x => x.Email);
                    var emailString = string.Join(", ", emailAddresses);
                    return string.Format(Strings.PageSetSyncOwnerShareInfoFormat, emailString);
                }
            }

            var ownerEmail = CurrentUser.SyncPermissionsCache.GetOwnerEmailAddress(pageSetDescriptor.UniqueId);

            return string.Format(Strings.PageSetSyncNonOwnerShareInfoFormat, ownerEmail);
        }

        /// <summary>
        /// True only for a synced page set when the user is logged out or the cache says the user
        /// is not authorized for it.
        /// </summary>
        public bool SyncIsInErrorState(IPageSetDescriptor descriptor)
        {
            return IsSynced(descriptor) &&
                   (!_userHasLoginCredentials ||
                    !CurrentUser.SyncPermissionsCache.IsAuthorized(descriptor.UniqueId));
        }

        /// <summary>
        /// Only PageSetNewerSchemaException is caught, and its message is shown in an error dialog
        /// with a single OK button; other exceptions reach the caller.
        /// </summary>
        public void TryPowerUserLinkPageSet(LocalPageSetDescriptor localPageSetDescriptor)
        {
            try
            {
                CurrentUser.PowerUserLinkPageSet(localPageSetDescriptor);
            }
            catch (PageSetNewerSchemaException exception)
            {
                _powerUserLinkPageSetErrorDialogViewModel = new AlertDialogViewModel(new DefaultLocalizedTextProvider("GenericError"),
                                                                                     new PassThroughTextProvider(exception.Message),
                                                                                     "GenericOK",
                                                                                     null,
                                                                                     result =>
                                                                                     {
                                                                                         // The close callback closes the error dialog and
                                                                                         // clears the field, whatever the result.
                                                                                         _dialogPresenter.CloseDialog(_powerUserLinkPageSetErrorDialogViewModel);
                                                                                         _powerUserLinkPageSetErrorDialogViewModel = null;
                                                                                     });

                _dialogPresenter.ShowDialog(new StandardDialogInfo(_powerUserLinkPageSetErrorDialogViewModel));
            }
        }
    }
}
