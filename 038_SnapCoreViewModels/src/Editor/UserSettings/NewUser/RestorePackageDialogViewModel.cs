/*
 * A modal dialog that lists local restore packages found under the user data folder, split into
 * user backups and page sets, and closes with Ok or Cancel. The constructor wraps two private
 * observable lists in read-only views, picks the first filter option, and fills both lists by a
 * recursive folder scan. The filter decides which of the two views PackageItems exposes. Each item
 * receives DeletePackage as a callback, which removes the file and its entry. Any list left empty
 * holds a NoPackagesStub placeholder, which can never become the selection that enables
 * RestoreCommand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using MvvmCross.Commands;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    public class RestorePackageDialogViewModel : ModalViewModel, ILocalizable
    {
        private readonly IFileStore _fileStore;
        private RestorePackageItem _selectedPackage;
        private EnumItem<RestorePackageFilter> _selectedPackageFilter;
        private string _title;
        private string _cancelText;
        private string _restoreText;
        private string _deleteText;
        private ReadOnlyObservableCollection<RestorePackageItem> _packageItems;
        /// <summary>
        /// Both lists are only changed here and exposed through read-only wrappers, so views see
        /// additions and removals without the property itself changing.
        /// </summary>
        private readonly ObservableCollection<RestorePackageItem> _pageSetItems = new ObservableCollection<RestorePackageItem>();
        private readonly ObservableCollection<RestorePackageItem> _userBackupItems = new ObservableCollection<RestorePackageItem>();

        public RestorePackageDialogViewModel(Action<ModalResult> resultAction)
            : base(resultAction)
        {
            _fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            UserBackupItems = new ReadOnlyObservableCollection<RestorePackageItem>(_userBackupItems);
            PageSetItems = new ReadOnlyObservableCollection<RestorePackageItem>(_pageSetItems);

            CancelCommand = new MvxCommand(() => Close(ModalResult.Cancel));
            // Restore is enabled only when the selected item has a non-empty FilePath. The
            // SelectedPackage setter raises CanExecuteChanged so bound buttons re-check this.
            RestoreCommand = new MvxCommand(() => Close(ModalResult.Ok), () => !string.IsNullOrEmpty(_selectedPackage?.FilePath));

            // ToList keeps one fixed set of EnumItem instances. A lazy query would build new items
            // on each enumeration, breaking the reference comparison and IsSelected flags in
            // PackageFilter.
            PackageFilterOptions =
                ((RestorePackageFilter[])Enum.GetValues(typeof(RestorePackageFilter)))
                .Cast<RestorePackageFilter>().Select(e => new EnumItem<RestorePackageFilter>(e, null))
                .ToList();

            // This must follow the wrapper setup above. Setting the filter assigns PackageItems to
            // one of those wrappers, which would still be null earlier. Items added later by
            // InitializeBackupItems show through the same wrapper.
            PackageFilter = PackageFilterOptions.First();

            InitializeBackupItems();
            Localize();
        }

        public string Title
        {
            get { return _title; }
            private set
            {
                // An ordinal comparison means an unchanged value raises no PropertyChanged. The
                // other text setters follow the same pattern.
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string CancelText
        {
            get { return _cancelText; }
            private set
            {
                if (string.Equals(_cancelText, value, StringComparison.Ordinal)) return;
                _cancelText = value;
                RaisePropertyChanged(() => CancelText);
            }
        }

        public string RestoreText
        {
            get { return _restoreText; }
            private set
            {
                if (string.Equals(_restoreText, value, StringComparison.Ordinal)) return;
                _restoreText = value;
                RaisePropertyChanged(() => RestoreText);
            }
        }

        public string DeleteText
        {
            get { return _deleteText; }
            private set
            {
                if (string.Equals(_deleteText, value, StringComparison.Ordinal)) return;
                _deleteText = value;
                RaisePropertyChanged(() => DeleteText);
            }
        }

        public IMvxCommand CancelCommand { get; }
        public IMvxCommand RestoreCommand { get; }

        public ReadOnlyObservableCollection<RestorePackageItem> PackageItems
        {
            get { return _packageItems; }
            private set
            {
                // This compares by reference for these collections, so notifying happens only when
                // the filter switches to the other wrapper.
                if (Equals(_packageItems, value)) return;
                _packageItems = value;
                RaisePropertyChanged(() => PackageItems);
            }
        }

        public ReadOnlyObservableCollection<RestorePackageItem> UserBackupItems { get; }
        public ReadOnlyObservableCollection<RestorePackageItem> PageSetItems { get; }

        public RestorePackageItem SelectedPackage
        {
            get { return _selectedPackage; }
            set
            {
                if (Equals(_selectedPackage, value)) return;
                // Placeholders are silently ignored, and the previous selection stays. Clicking
                // the "no packages" row therefore cannot enable Restore.
                if (value is NoPackagesStub) return;
                _selectedPackage = value;
                RaisePropertyChanged(() => SelectedPackage);
                RestoreCommand.RaiseCanExecuteChanged();
            }
        }

        public IEnumerable<EnumItem<RestorePackageFilter>> PackageFilterOptions { get; }

        public EnumItem<RestorePackageFilter> PackageFilter
        {
            get { return _selectedPackageFilter; }
            set
            {
                // Only the previous option is cleared and the new one flagged, so at most one
                // option has IsSelected true.
                if (!ReferenceEquals(_selectedPackageFilter, value))
                {
                    if (_selectedPackageFilter != null)
                    {
                        _selectedPackageFilter.IsSelected = false;
                    }

                    _selectedPackageFilter = value;

                    if (_selectedPackageFilter != null)
                    {
                        _selectedPackageFilter.IsSelected = true;
                    }

                    // Switching lists drops the selection, so an item from the now hidden list
                    // cannot stay selected for Restore.
                    SelectedPackage = null;
                    UpdateFilteredPackages();
                }

                // This is raised even when the same instance is assigned again.
                RaisePropertyChanged(() => PackageFilter);
            }
        }

        public void Localize()
        {
            Title = Strings.RestoreUserOrPageSetTitle;
            CancelText = Strings.GenericCancel;
            RestoreText = Strings.Restore;
            DeleteText = Strings.GenericDelete;
        }

        private void InitializeBackupItems()
        {
            // Both lists are cleared first, so a second call rebuilds them instead of appending
            // duplicates.
            _userBackupItems.Clear();
            _pageSetItems.Clear();

            var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();

            List<RestorePackageItem> packagesFoundRecursively = new List<RestorePackageItem>();
            GetPackageItemsRecursively(_fileStore, appPaths.UserDataDir, packagesFoundRecursively);
            // Sorting uses the items' own ordering before the split, so each list keeps that
            // order.
            packagesFoundRecursively.Sort();

            foreach (var packageItem in packagesFoundRecursively)
            {
                if (packageItem.IsUserBackup)
                {
                    _userBackupItems.Add(packageItem);
                }
                else
                {
                    _pageSetItems.Add(packageItem);
                }
            }

            // A placeholder row is added so the list shows a message instead of being empty.
            // SelectedPackage refuses to select it.
            if (_userBackupItems.Count == 0)
            {
                _userBackupItems.Add(new NoPackagesStub(Strings.NoLocalUserRestorePackagesAvailable));
            }

            if (_pageSetItems.Count == 0)
            {
                _pageSetItems.Add(new NoPackagesStub(Strings.NoLocalPageSetRestorePackagesAvailable));
            }
        }

        /// <summary>
        /// The scan is depth-first: files at this level are added first, then each subfolder is
        /// searched. Extensions match case-insensitively, and a name matching the backup extension
        /// is tested first. A folder with no matching files adds nothing.
        /// </summary>
        private void GetPackageItemsRecursively(IFileStore fileStore, string rootFolder, List<RestorePackageItem> backupItems)
        {
            foreach (var file in fileStore.GetFilesIn(rootFolder))
            {
                if (file.EndsWith(LocalUserService.UserBackupExtension, StringComparison.OrdinalIgnoreCase))
                {
                    backupItems.Add(new RestorePackageItem(file, DeletePackage, isUserBackup: true));
                }
                else if (file.EndsWith(LocalUserService.PageSetFileExtension, StringComparison.OrdinalIgnoreCase))
                {
                    backupItems.Add(new RestorePackageItem(file, DeletePackage, isUserBackup: false));
                }
            }

            foreach (var folder in fileStore.GetFoldersIn(rootFolder))
            {
                // Skip the Users folder.
                if (Path.GetFileName(folder) == LocalUserService.UsersFolder)
                {
                    continue;
                }

                GetPackageItemsRecursively(fileStore, folder, backupItems);
            }
        }

        private void DeletePackage(RestorePackageItem backupItem)
        {
            // The selection is cleared before deleting, so Restore is disabled and cannot target a
            // removed file.
            if (Equals(SelectedPackage, backupItem))
            {
                SelectedPackage = null;
            }

            // The file is deleted before the entry is removed. If DeleteFile throws, the item
            // stays listed.
            _fileStore.DeleteFile(backupItem.FilePath);

            if (backupItem.IsUserBackup)
            {
                _userBackupItems.Remove(backupItem);
                if (_userBackupItems.Count == 0)
                {
                    // This re-adds the placeholder once the last real item is gone, matching what
                    // InitializeBackupItems does for an empty scan.
                    _userBackupItems.Add(new NoPackagesStub(Strings.NoLocalUserRestorePackagesAvailable));
                }
            }
            else
            {
                _pageSetItems.Remove(backupItem);
                if (_pageSetItems.Count == 0)
                {
                    _pageSetItems.Add(new NoPackagesStub(Strings.NoLocalPageSetRestorePackagesAvailable));
                }
            }
        }

        private void UpdateFilteredPackages()
        {
            // No copy is made; PackageItems points at one of the two existing wrappers. The User
            // value selects backups, and every other filter value selects page sets.
            PackageItems = _selectedPackageFilter.Value == RestorePackageFilter.User ? UserBackupItems : PageSetItems;
        }
    }
}
