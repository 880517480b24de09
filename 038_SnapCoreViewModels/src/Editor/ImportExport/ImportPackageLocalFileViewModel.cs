/*
 * Lists package files found under the app's user data folder and lets the user pick or delete one.
 * The constructor scans that folder recursively, skipping the users subfolder, and keeps files
 * whose names end with any given extension. It sorts them by path and shows a stub entry when none
 * are found. Choosing an item passes its path and a read-stream factory back through the two
 * constructor callbacks; clearing the choice passes null to both. Deleting an item removes the
 * file from disk and from the list.
 */
using MvvmCross.Commands;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Converters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Snap.Core.ViewModels.Editor.ImportExport
{
    public class ImportPackageLocalFileViewModel : SnapViewModelBase, ILocalizable
    {
        private readonly ObservableCollection<PackageLocalFileItem> _packageItems;

        private readonly List<string> _fileExtensions;

        private readonly IFileStore _fileStore;

        private readonly Action<string> _setFilePathCallback;

        private readonly Action<Func<Stream>> _setWriteStreamProviderCallback;

        private readonly IAppPaths _appPaths;

        private readonly string _usersPath;

        private PackageLocalFileItem _selectedPackge;

        public ImportPackageLocalFileViewModel(
            IEnumerable<string> fileExtensions,
            Action<string> setFilePathCallback,
            Action<Func<Stream>> setWriteStreamProviderCallback)
        {
            _packageItems = new ObservableCollection<PackageLocalFileItem>();

            // Copied, so later changes to the caller's sequence do not change which files match.
            _fileExtensions = new List<string>(fileExtensions);
            _setFilePathCallback = setFilePathCallback;
            _setWriteStreamProviderCallback = setWriteStreamProviderCallback;

            _fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            _appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            // The users folder is compared against scanned folder paths and skipped.
            _usersPath = Path.Combine(_appPaths.UserDataDir, LocalUserService.UsersFolder);

            // A read-only view over the same collection, so items added or removed later show up
            // in bindings.
            PackageFileItems = new ReadOnlyObservableCollection<PackageLocalFileItem>(_packageItems);

            InitializePackageFileItems();
            Localize();
        }

        public string DeleteText
        {
            get => _deleteText;
            private set
            {
                if (string.Equals(_deleteText, value, StringComparison.Ordinal))
                    return;

                _deleteText = value;
                RaisePropertyChanged(() => DeleteText);
            }
        } private string _deleteText;


        public ReadOnlyObservableCollection<PackageLocalFileItem> PackageFileItems { get; }

        public PackageLocalFileItem SelectedPackage
        {
            get => _selectedPackge;
            set
            {
                // Items compare equal by path, ignoring case, so picking an item with the same
                // path again does nothing.
                if (Equals(_selectedPackge, value))
                    return;

                // The stub can never be selected; the current selection stays as it was.
                if (value is NoLocalPackagesAvailableStub)
                    return;

                _selectedPackge = value;

                RaisePropertyChanged(() => SelectedPackage);

                if (_selectedPackge != null)
                {
                    _setFilePathCallback(_selectedPackge.FilePath);
                    // OpenPageSet reads the selection when it is called, not when it is handed
                    // over, so it opens whatever is selected at that moment.
                    _setWriteStreamProviderCallback(OpenPageSet);
                }
                else
                {
                    _setFilePathCallback(null);
                    _setWriteStreamProviderCallback(null);
                }
            }
        }

        public void Localize()
        {
            DeleteText = Strings.GenericDelete;
        }

        /// <summary>
        /// Subclasses can override this to change the empty-list message.
        /// </summary>
        protected virtual string GetNoPackagesAvailableText()
        {
            return Strings.NoPageBundlesAvailable;
        }

        private Stream OpenPageSet()
        {
            return _fileStore.OpenRead(_selectedPackge.FilePath);
        }

        private void InitializePackageFileItems()
        {
            _packageItems.Clear();
            var pageSetFileNames = new List<PackageLocalFileItem>();

            GetPackageItemsRecursively(_fileStore, _appPaths.UserDataDir, pageSetFileNames);
            // Sorted with PackageLocalFileItem.CompareTo, that is by full path in current-culture
            // order, so files in subfolders sit among their siblings by path.
            pageSetFileNames.Sort();

            if (pageSetFileNames.Count > 0)
            {
                foreach (var item in pageSetFileNames)
                    _packageItems.Add(item);
            }
            else
            {
                // The list is never left empty; a stub carries the message instead.
                _packageItems.Add(new NoLocalPackagesAvailableStub(GetNoPackagesAvailableText()));
            }
        }

        private void GetPackageItemsRecursively(IFileStore fileStore, string rootFolder, List<PackageLocalFileItem> pageSetItems)
        {
            // Don't scan the users data dir
            if (string.Equals(rootFolder, _usersPath, StringComparison.OrdinalIgnoreCase))
                return;

            // Files in each folder are added before its subfolders are searched; the suffix test
            // ignores case, so "a.PKG" matches ".pkg".
            foreach (var filePath in fileStore.GetFilesIn(rootFolder))
            {
                if (_fileExtensions.Any(ext => filePath.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
                    pageSetItems.Add(new PackageLocalFileItem(filePath, DeletePackage));
            }

            foreach (var subFolder in fileStore.GetFoldersIn(rootFolder))
                GetPackageItemsRecursively(fileStore, subFolder, pageSetItems);
        }

        private void DeletePackage(PackageLocalFileItem pageSetItem)
        {
            // The selection is cleared first so both callbacks get null before the file
            // disappears.
            if (Equals(SelectedPackage, pageSetItem))
                SelectedPackage = null;

            _fileStore.DeleteFile(pageSetItem.FilePath);
            // Removal matches by path, ignoring case, through PackageLocalFileItem.Equals.
            _packageItems.Remove(pageSetItem);

            // Deleting the last file puts the stub back.
            if (_packageItems.Count == 0)
                _packageItems.Add(new NoLocalPackagesAvailableStub(GetNoPackagesAvailableText()));
        }
    }

    /// <summary>
    /// Declares no members; all behavior comes from the MvvmCross enum converter base for
    /// PackageItemSort.
    /// </summary>
    public class PackageItemSortValueConverter : MvxEnumValueConverter<PackageItemSort>
    {
    }
}
