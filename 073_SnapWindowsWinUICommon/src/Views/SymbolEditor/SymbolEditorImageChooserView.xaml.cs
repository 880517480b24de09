using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.SymbolEditor;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.SymbolEditor;

/// <summary>
/// An imagechooser that also can choose from the symbollibrary.
/// </summary>// The ctor adds the Chose symbol item to the ContextMenu.
public class SymbolEditorImageChooserView : ImageChooserView
{
	public SymbolEditorImageChooserView(SymbolEditorImageChooserViewModel viewModel, Microsoft.UI.Xaml.Window window)
		: base(viewModel, window)
	{
		// Insert the "Choose symbol" item in the top of the list. 
		Items.Insert(0, new MenuFlyoutItem
		{
			Text = ViewModel.PickSymbolPickerLabel,
			Command = ViewModel.OpenSymbolLibraryCommand
		});
	}

	/// <summary>
	/// Field initializers run before the base constructor, so the logger is ready even if Source is
	/// assigned during base construction.
	/// </summary>
	private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<SymbolEditorImageChooserView>>();

	/// <summary>
	/// The cast holds because the constructor only accepts a SymbolEditorImageChooserViewModel.
	/// </summary>
	public override SymbolEditorImageChooserViewModel ViewModel => (SymbolEditorImageChooserViewModel)base.ViewModel;

	/// <summary>
	/// Set which image source the ImageChooser should show. For example, set ImageChooserSource.PictureLibrary, if you want the Picture view.
	/// </summary>
	public override ImageChooserSource Source
	{
		get => _source;
		set
		{
			_source = value;
			// Every source other than SymbolPicker, including values not listed, goes to the
			// camera permission check.
			switch (_source)
			{
				case ImageChooserSource.SymbolPicker:
					ViewModel.ShowSymbolPicker();
					break;
				default:
					// Runs asynchronously so the view don't get stuck if the user don't respond to the prompt.
					CheckCameraPermissionAsync().FireAndForget(_logger);
					break;
			}
		}
	}
}
