/*
 * Shows a symbol-editor view inside a dialog and replaces it whenever the dialog view model's
 * symbol editor view model changes, through a one-way binding. The constructor sets the data
 * context before creating the binding context, and dispose releases that context.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.SymbolEditor;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.SymbolEditor;

public sealed partial class SymbolEditorDialogView
{
	/// <summary>
	/// Maps the view model's SymbolEditorViewModel onto this view's private setter, which rebuilds
	/// the child editor.
	/// </summary>
	private static readonly SimpleOneWayBindingDescription<SymbolEditorDialogView, SymbolEditorDialogViewModel> _bindingDescription =
		new SimpleOneWayBindingDescription<SymbolEditorDialogView, SymbolEditorDialogViewModel>
		{
			{ v => v.SymbolEditorViewModel,
				vm => vm.SymbolEditorViewModel }
		};

	private SimpleOneWayBindingContext<SymbolEditorDialogView, SymbolEditorDialogViewModel>? _bindingContext;

	private SymbolEditorView? _symbolEditorView;

	public SymbolEditorDialogView(SymbolEditorDialogViewModel viewModel)
		: base("SnapContentDialogStyle")
	{
		InitializeComponent();

		// Must precede InitializeBindings, because ViewModel is read from DataContext.
		DataContext = viewModel;

		InitializeBindings();
	}

	private SymbolEditorDialogViewModel? ViewModel => DataContext as SymbolEditorDialogViewModel;

	private SymbolEditorViewModel? SymbolEditorViewModel
	{
		get => _symbolEditorView!.ViewModel;
		set
		{
			// If we already have a previous view, clear this.
			if (_symbolEditorView is not null)
			{
				// Removing the old view first keeps at most one editor in RootGrid.
				RootGrid.Children.Remove(_symbolEditorView);
				_symbolEditorView = null;
			}

			// A null value leaves the dialog with no editor.
			if (value is null)
			{
				return;
			}

			_symbolEditorView = new SymbolEditorView(value);

			RootGrid.Children.Add(_symbolEditorView);
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			_bindingContext?.Dispose();
			_bindingContext = null;

			_symbolEditorView = null;
		}

		base.Dispose(disposing);
	}

	protected override void InitializeBindings()
	{
		// Disposes any earlier context so a repeated call does not leave two contexts.
		_bindingContext?.Dispose();
		_bindingContext = null;

		_bindingContext =
			new SimpleOneWayBindingContext<SymbolEditorDialogView, SymbolEditorDialogViewModel>(this, ViewModel,
				_bindingDescription, true);

		base.InitializeBindings();
	}
}
