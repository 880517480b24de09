/*
 * Lists the files in the user data directory whose extension is in the given list and lets the
 * user pick one. On Select, it hands the file's path, name and a stream opener to the import
 * delegate, then closes with Ok. The table view model is bound to SelectedItem by name. Localize
 * runs before the items are built because the placeholder item, shown when no file matches, takes
 * its text from _dummyItemText. The placeholder has no file path, so selecting it is refused and
 * Select stays disabled. Cancel closes with Cancel without touching the delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Logging;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Dialog;

/// <summary>
/// Dialog used to select a user sound file
/// </summary>
public sealed class SoundPickerDialogViewModel : ModalViewModel, ILocalizable
{
    private readonly IFileStore _fileStore;
    private readonly IImportSoundDialogViewModelDelegate _importSoundDialogViewModelDelegate;
    /// <summary>
    /// Entries are compared with Path.GetExtension output, which includes the leading dot, as in
    /// ".wav". List.Contains is case-sensitive, so a ".WAV" file does not match a ".wav" entry.
    /// </summary>
    private readonly List<string> _soundFileExts;
    private string     _dummyItemText;
    private string     _cancelButtonText;
    private string     _selectButtonText;
    private string     _titleText;
    private SoundPickerItem _selectedItem;

    public SoundPickerDialogViewModel(IImportSoundDialogViewModelDelegate importSoundDialogViewModelDelegate, List<string> soundFileExts, Action<ModalResult> resultAction) : base(resultAction)
    {
        _importSoundDialogViewModelDelegate = importSoundDialogViewModelDelegate;
        _soundFileExts = soundFileExts;
        _fileStore     = CoreIoc.Provider.Resolve<IFileStore>();

        CancelCommand = new MvxCommand(() => { Close(ModalResult.Cancel); });
        // Select is enabled only while an item with a file path is selected.
        SelectCommand = new MvxCommand(OnSelectCommand, () => EnableSelectButton);
        // This must come before InitializeSoundPickerItems, which reads _dummyItemText for the
        // placeholder.
        Localize();

        // The table reads and writes this dialog's SelectedItem through the property name passed
        // here.
        SoundPickerDialogTableViewModel = new SoundPickerDialogTableViewModel(this, nameof(SelectedItem), InitializeSoundPickerItems());
    }

    public string CancelButtonText
    {
        get => _cancelButtonText;
        private set
        {
            if (string.Equals(_cancelButtonText, value, StringComparison.Ordinal))
            {
                return;
            }

            _cancelButtonText = value;
            RaisePropertyChanged(nameof(CancelButtonText));
        }
    }

    public IMvxCommand CancelCommand { get; }

    public bool EnableSelectButton => SelectedItem != null;

    public string SelectButtonText
    {
        get => _selectButtonText;
        private set
        {
            if (string.Equals(_selectButtonText, value, StringComparison.Ordinal))
            {
                return;
            }

            _selectButtonText = value;
            RaisePropertyChanged(nameof(SelectButtonText));
        }
    }

    public IMvxCommand SelectCommand { get; }

    public SoundPickerItem SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (Equals(_selectedItem, value))
            {
                return;
            }

            // Items with no file path, which means the placeholder, are ignored, leaving both the
            // selection and the Select button as they were. The value must not be null, since its
            // FilePath is read.
            if (value.FilePath == null)
            {
                return;
            }

            _selectedItem = value;
            RaisePropertyChanged(nameof(EnableSelectButton));
            RaisePropertyChanged(nameof(SelectedItem));
            // This makes the bound button query the command's predicate again, which reads
            // EnableSelectButton.
            SelectCommand.TryRaiseCanExecuteChanged();
        }
    }

    public SoundPickerDialogTableViewModel SoundPickerDialogTableViewModel { get; }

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

    public void Localize()
    {
        CancelButtonText = Strings.GenericCancel;
        SelectButtonText = Strings.GenericSelect;
        TitleText        = Strings.SoundPickerDialogTitle;
        // This is a plain field, so a later call to Localize does not change the text of a
        // placeholder item that has already been created.
        _dummyItemText   = Strings.SoundPickerDialogDummyItem;
    }

    private void GetSoundPickerItemsRecursively(string rootFolder, List<SoundPickerItem> soundPickerItems)
    {
        // The depth of the search is whatever GetAllFiles returns for rootFolder; this method adds
        // no recursion of its own.
        var allFiles = _fileStore.GetAllFiles(rootFolder);
        foreach (var file in allFiles)
        {
            var fileExt = Path.GetExtension(file);
            // Files with no extension never match and are skipped.
            if (string.IsNullOrEmpty(fileExt))
            {
                continue;
            }

            if (_soundFileExts.Contains(fileExt))
            {
                // Each item sorts by file name using the current string culture.
                soundPickerItems.Add(new SoundPickerItem(file, Strings.Culture));
            }
        }
    }

    private List<SoundPickerItem> InitializeSoundPickerItems()
    {
        var dirPaths       = CoreIoc.Provider.Resolve<IAppPaths>();
        var soundFilePaths = new List<SoundPickerItem>();
        GetSoundPickerItemsRecursively(dirPaths.UserDataDir, soundFilePaths);

        // When nothing matches, a single placeholder item is shown. Otherwise the items are sorted
        // by file name with a culture-aware, case-sensitive comparison.
        if (soundFilePaths.Count == 0)
        {
            soundFilePaths.Add(new SoundPickerItem(_dummyItemText, Strings.Culture, true));
        }
        else
        {
            soundFilePaths.Sort();
        }

        return soundFilePaths;
    }

    private void OnSelectCommand()
    {
        _importSoundDialogViewModelDelegate.FileLocation = SelectedItem.FilePath;
        _importSoundDialogViewModelDelegate.FileName =
            SelectedItem.FileName;
        // The opener reads SelectedItem each time it is called and opens a new read-only
        // FileStream; whoever calls it owns the stream and must dispose it.
        _importSoundDialogViewModelDelegate.AudioFileInputStreamProvider = () =>
                                                                               {
                                                                                   Stream openReadStream =
                                                                                       new FileStream(
                                                                                           SelectedItem.FilePath,
                                                                                           FileMode.Open,
                                                                                           FileAccess.Read);
                                                                                   return Task.FromResult(
                                                                                       openReadStream);
                                                                               };

        // The dialog closes only after the delegate has the path, name and opener.
        Close(ModalResult.Ok);
    }
}
