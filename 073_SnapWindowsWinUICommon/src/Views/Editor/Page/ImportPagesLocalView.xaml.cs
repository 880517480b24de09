/*
 * Lets a wizard page pick a local import file through a Windows file-open picker limited to the
 * view model's extensions, then gives the view model the file's path and a function that opens it.
 * A second class converts a bool to a list's selection mode and back.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Storage;
using Windows.Storage.Pickers;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;
using Button = Microsoft.UI.Xaml.Controls.Button;
using Strings = Snap.Core.Locale.Strings;

namespace Snap.Windows.WinUI.Common.Views.Editor.Page;

public sealed partial class ImportPagesLocalView : WizardPageBase
{
	private StorageFile _importFile;

	public ImportPagesLocalView()
	{
		InitializeComponent();
		// Wraps the async picker so a bound button can run it.
		BrowseCommand = new MvxAsyncCommand(ShowFileBrowseDialog);
	}

	public ImportPagesLocalViewModel ViewModel => (ImportPagesLocalViewModel)DataContext;

	public string FileLocationText => Strings.FileLocation;

	public string BrowseText => Strings.Browse;

	public IMvxCommand BrowseCommand { get; }

	private async Task ShowFileBrowseDialog()
	{
		var openPicker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.Desktop };

		// Each view model extension becomes one picker filter, in list order.
		foreach (var filter in ViewModel.FileExtensions)
		{
			openPicker.FileTypeFilter.Add(filter);
		}

		// Initialize the file picker with the window handle (HWND)
		openPicker.InitializeForWindow(this.GetParentWindow());

		// Gives null on cancel, so an earlier path and provider stay as they were.
		var file = await openPicker.PickSingleFileAsync();

		if (file != null)
		{
			_importFile = file;
			ViewModel.ImportFilePath = _importFile.Path;
			// Reads the _importFile field each time it runs, so a later pick also changes older
			// providers; it waits for the async open to finish.
			Func<Stream> streamProvider = () => _importFile.OpenReadAsync().AsTask().GetAwaiter().GetResult()
			                                               .AsStreamForRead();
			ViewModel.ImportFileStreamProvider = streamProvider;
		}
	}
}

public class AllowSelectionToSelectionModeValueConverter : Microsoft.UI.Xaml.Data.IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, string language)
	{
		// True gives Single, false None; value must be a bool.
		return (bool)value
			       ? Microsoft.UI.Xaml.Controls.ListViewSelectionMode.Single
			       : Microsoft.UI.Xaml.Controls.ListViewSelectionMode.None;
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		// Only Single maps back to true; Multiple or None give false.
		return (Microsoft.UI.Xaml.Controls.ListViewSelectionMode)value == Microsoft.UI.Xaml.Controls.ListViewSelectionMode.Single;
	}
}
