/*
 * Lets the user save the current whiteboard as a JPEG file through a save dialog. The constructor
 * binds the view model and hooks the share button, and Dispose unhooks it. On click a snapshot is
 * taken first, then the picker is shown, the bytes are written, and the menu closes.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Whiteboards;
using Snap.Core.WhiteBoard;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Storage.Pickers;

namespace Snap.Windows.WinUI.Common.Views.Whiteboards;

/// <summary>
/// Whiteboard menu view
/// </summary>
public sealed partial class WhiteboardMenuView
{
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WhiteboardMenuView>>();

    public WhiteboardMenuView(WhiteboardMenuViewModel viewmodel) : base(null)
    {
        InitializeComponent();

        DataContext = viewmodel;

        ShareButton.Click += OnShareButtonClicked;
    }

    public WhiteboardMenuViewModel ViewModel => (WhiteboardMenuViewModel)DataContext;

    protected override void Dispose(bool disposing)
    {
        ShareButton.Click -= OnShareButtonClicked;

        base.Dispose(disposing);
    }

    /// <summary>
    /// When the user clicks share, this method saves a snapshot of the whiteboard to file
    /// </summary>
    private void OnShareButtonClicked(object sender, RoutedEventArgs args)
    {
        // The click handler is synchronous, so the async save runs without being awaited, with the
        // logger passed to FireAndForget.
        ShowFileBrowseDialog().FireAndForget(_logger);
    }

    private async Task ShowFileBrowseDialog()
    {
        var image = ViewModel?.WhiteboardEditorViewModel?.GetSnapshot(SnapshotImageFormat.Jpeg);
        // With no snapshot there is nothing to save, so the menu stays open.
        if (image == null)
        {
            return;
        }

        var progress = new FileSavePicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,

            SuggestedFileName = ViewModel.GetSuggestedFileName()
        };

        progress.FileTypeChoices.Add(ViewModel.FileTypeName, [".jpeg"]);

        // Ties the picker to the hosting window before it is shown.
        progress.InitializeForWindow(this.GetParentWindow());

        var file = await progress.PickSaveFileAsync().AsTask().ConfigureAwait(true);
        if (file != null)
        {
            var fileStream = await file.OpenStreamForWriteAsync().ConfigureAwait(true);
            // Truncating first means a 500 KB image over an 800 KB file leaves no old bytes.
            fileStream.SetLength(0);
            fileStream.Write(image.Data);
            fileStream.Flush();
            fileStream.Close();
        }

        // Also reached when the user cancels the picker.
        ViewModel.Close(ModalResult.None);
    }
}
