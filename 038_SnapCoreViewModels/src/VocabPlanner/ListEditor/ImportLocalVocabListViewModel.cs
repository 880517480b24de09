/*
 * Lists vocab list files from the user data folder in a modal so the user can pick one to import.
 * The constructor resolves the file store and app paths, builds the Done and Cancel commands, sets
 * the captions, and then scans the folder once. Each file whose extension is .txt becomes a
 * VocabListFileDescriptor that opens the file only when its list is built. Done can execute only
 * while SelectedVocabList is non-null, and the selection setter re-raises CanExecuteChanged to
 * keep that current. Both commands call the constructor's callback directly, passing Ok or Cancel.
 */
using MvvmCross.Commands;
using Snap.Core.EntityModel;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace Snap.Core.ViewModels.VocabPlanner.ListEditor
{
    public class ImportLocalVocabListViewModel : ModalViewModel, ILocalizable
    {
        private readonly IAppPaths _appPaths;
        private readonly IFileStore _fileStore;

        private VocabListDescriptor _selectedVocabList;
        private List<VocabListDescriptor> _vocabLists;

        public ImportLocalVocabListViewModel(PageSet pageSet, Action<ModalResult> onDone) : base(onDone)
        {
            PageSet = pageSet;
            // Both services must be resolved before InitializeVocabListSourceOptions runs at the
            // end of the constructor, because the scan uses both fields.
            _fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            _appPaths = CoreIoc.Provider.Resolve<IAppPaths>();

            // The can-execute predicate keeps Done disabled until a list is selected, and it
            // becomes disabled again if the selection is set back to null.
            DoneCommand = new MvxCommand(() =>
            {
                onDone(ModalResult.Ok);
            }, () => SelectedVocabList != null);

            CancelCommand = new MvxCommand(() =>
            {
                onDone(ModalResult.Cancel);
            });

            Localize();
            // The folder is scanned only at construction, so files added later appear only in a
            // new instance.
            InitializeVocabListSourceOptions();
        }

        /// <summary>
        /// GetLocalFileVocabLists compares this case-insensitively, so "Words.TXT" is listed as
        /// well as "words.txt".
        /// </summary>
        public static string VocabListFileExtension => ".txt";

        public VocabListDescriptor SelectedVocabList
        {
            get => _selectedVocabList;
            set
            {
                // The static object.Equals handles null on either side, so clearing the selection
                // twice raises nothing.
                if (Equals(_selectedVocabList, value))
                {
                    return;
                }

                _selectedVocabList = value;
                RaisePropertyChanged(nameof(SelectedVocabList));
                (DoneCommand as MvxCommand)?.RaiseCanExecuteChanged();
            }
        }

        public List<VocabListDescriptor> VocabLists
        {
            get => _vocabLists;
            private set
            {
                // Lists are compared by reference, so assigning a new list instance always
                // notifies, even when its contents are the same.
                if (Equals(_vocabLists, value))
                {
                    return;
                }
                _vocabLists = value;
                RaisePropertyChanged(nameof(VocabLists));
            }
        }

        public PageSet PageSet { get; }

        private bool _showLocalFileImport;
        public bool ShowLocalFileImport
        {
            get => _showLocalFileImport;
            private set
            {
                if (_showLocalFileImport == value)
                {
                    return;
                }

                _showLocalFileImport = value;
                RaisePropertyChanged(nameof(ShowLocalFileImport));
            }
        }

        private bool _noLocalFiles;
        public bool ShowNoLocalFilesLabel
        {
            // The backing field is named _noLocalFiles and is set true when the scan found no
            // matching files.
            get => _noLocalFiles;
            private set
            {
                if (_noLocalFiles == value)
                {
                    return;
                }

                _noLocalFiles = value;
                RaisePropertyChanged(nameof(ShowNoLocalFilesLabel));
            }
        }

        private string _localFilePath;
        public string LocalFilePath
        {
            get => _localFilePath;
            set
            {
                if (string.Equals(_localFilePath, value, StringComparison.Ordinal))
                {
                    return;
                }
                _localFilePath = value;
                RaisePropertyChanged(nameof(LocalFilePath));
            }
        }

        public IMvxCommand DoneCommand { get; }

        public IMvxCommand CancelCommand { get; }

        private string _browseText;
        public string BrowseText
        {
            get => _browseText;
            private set
            {
                if (string.Equals(_browseText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _browseText = value;
                RaisePropertyChanged(nameof(BrowseText));
            }
        }

        private string _doneText;
        public string DoneText
        {
            get => _doneText;
            private set
            {
                if (string.Equals(_doneText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _doneText = value;
                RaisePropertyChanged(nameof(DoneText));
            }
        }

        private string _cancelText;
        public string CancelText
        {
            get => _cancelText;
            private set
            {
                if (string.Equals(_cancelText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cancelText = value;
                RaisePropertyChanged(nameof(CancelText));
            }
        }

        private string _titleText;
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
                RaisePropertyChanged(nameof(TitleText));
            }
        }

        private string _fileLocationText;
        public string FileLocationText
        {
            get => _fileLocationText;
            private set
            {
                if (string.Equals(_fileLocationText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _fileLocationText = value;
                RaisePropertyChanged(nameof(FileLocationText));
            }
        }

        private string _fileTypesText;
        public string FileTypesText
        {
            get => _fileTypesText;
            private set
            {
                if (string.Equals(_fileTypesText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _fileTypesText = value;
                RaisePropertyChanged(nameof(FileTypesText));
            }
        }

        private string _noLocalFilesText;
        public string NoLocalFilesText
        {
            get => _noLocalFilesText;
            private set
            {
                if (string.Equals(_noLocalFilesText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _noLocalFilesText = value;
                RaisePropertyChanged(nameof(NoLocalFilesText));
            }
        }

        public void Localize()
        {
            BrowseText = Strings.Browse;
            DoneText = Strings.GenericDone;
            CancelText = Strings.GenericCancel;
            TitleText = Strings.VocabFilterImportLocalListTitle;
            FileLocationText = Strings.FileLocation;
            FileTypesText = Strings.VocabFilterFileTypes;
            NoLocalFilesText = Strings.NoVocabListsAvailable;
        }

        /// <summary>
        /// Collects into a local list and assigns VocabLists once at the end, so bindings get one
        /// notification with the complete list.
        /// </summary>
        private void InitializeVocabListSourceOptions()
        {
            var vocabListsList = new List<VocabListDescriptor>();

            // recurse: false limits the scan to files directly in UserDataDir, and subfolders are
            // ignored.
            GetLocalFileVocabLists(_fileStore, _appPaths.UserDataDir, vocabListsList, recurse: false);
            ShowLocalFileImport = true;
            // For example, a folder holding only notes.doc yields Count 0, so the empty-state
            // label is shown.
            ShowNoLocalFilesLabel = vocabListsList.Count == 0;

            VocabLists = vocabListsList;
        }

        /// <summary>
        /// Appends to the list passed in rather than returning one, so that all recursive calls
        /// fill the same list.
        /// </summary>
        private void GetLocalFileVocabLists(IFileStore fileStore, string rootFolder,
            List<VocabListDescriptor> vocabLists, bool recurse)
        {
            foreach (var filePath in fileStore.GetFilesIn(rootFolder))
            {
                // Path.GetExtension keeps the dot, so "animals.txt" gives ".txt"; a file with no
                // extension gives an empty string and is skipped.
                if (!string.Equals(Path.GetExtension(filePath), VocabListFileExtension, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // The lambda captures this iteration's filePath, so each descriptor opens its own
                // file, and it opens it only when FactoryVocabList runs.
                vocabLists.Add(new VocabListFileDescriptor(PageSet, filePath, () => fileStore.OpenRead(filePath)));
            }

            if (!recurse)
            {
                return;
            }

            // When recursion is on, each subfolder is walked depth-first with the same flag.
            foreach (var folder in fileStore.GetFoldersIn(rootFolder))
            {
                GetLocalFileVocabLists(fileStore, folder, vocabLists, recurse);
            }
        }
    }
}
