using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Commands;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.ServiceImpl;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Pickers;

namespace Snap.Windows.WinUI.Common.Views.Editor.ImportExport;

public sealed partial class ExportPackageLocalView
{
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<ExportPackageLocalView>>();

    private StorageFile _saveFile;

    public ExportPackageLocalView()
    {
        InitializeComponent();
        BrowseCommand = new MvxAsyncCommand(ShowFileBrowseDialog);
    }

    public ExportPackageLocalViewModel ViewModel => (ExportPackageLocalViewModel) DataContext;
    public string SaveLocationText => Strings.SaveLocation;

    public string BrowseText => Strings.Browse;
    public IMvxCommand BrowseCommand { get; }

    private async Task ShowFileBrowseDialog()
    {
        var picker = new FileSavePicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            SuggestedFileName = ViewModel.SuggestedFileName
        };
        picker.FileTypeChoices.Add(ViewModel.FileTypeName, new List<string> {ViewModel.FileExtension});
        // Desktop WinUI pickers need an owner window before they can be shown.
        picker.InitializeForWindow(this.GetParentWindow());

        var chosenFile = await picker.PickSaveFileAsync();
        // Null means the user cancelled, so the earlier choice stays in place.
        if (chosenFile != null)
        {
            // Fire-and-forget delete even if choosing the same folder since they may not overwrite
            // Rather take our chances with this than show a Confirm Override dialog
            DeleteOldFileIfNecessary(_saveFile, chosenFile).FireAndForget(_logger);
            // The previous file was already passed to the delete above, so replacing it here does
            // not lose it even while that delete is running.
            _saveFile = chosenFile;
            ViewModel.ExportPath = _saveFile.Path;
            ViewModel.ExportFileHandler = new WinUiExportFileHandler(_saveFile, OnExportFileDeleted);
        }
    }

    /// <summary>
    /// With _saveFile cleared, the next pick has no earlier file to delete.
    /// </summary>
    private void OnExportFileDeleted()
    {
        _saveFile = null;
        ViewModel.ExportPath = null;
        ViewModel.ExportFileHandler = null;
    }

    /// <summary>
    /// Removes the earlier pick only when its path differs, compared case-insensitively, and it is
    /// still zero bytes, so a file the export already wrote is kept.
    /// </summary>
    private async Task DeleteOldFileIfNecessary(StorageFile oldFile, StorageFile newFile)
    {
        // Only delete the old file if we created it (i.e. it is not an existing file we don't know about)
        if (oldFile != null && !string.Equals(oldFile.Path, newFile.Path, StringComparison.OrdinalIgnoreCase) &&
            (await oldFile.GetBasicPropertiesAsync()).Size == 0)
            try
            {
                await oldFile.DeleteAsync();
            }
            catch (Exception e)
            {
                // On DeleteAsync fail, Access Denied raised by Scenario Group A design
                // This purposefully leaves empty files behind for now
                Console.WriteLine(e);
            }
    }
}
