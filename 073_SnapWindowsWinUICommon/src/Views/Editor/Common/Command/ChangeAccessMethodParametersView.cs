using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Common.Command;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command;

/// <summary>
/// Interaction logic for ChangeAcceessMethodParametersView.xaml
/// Implements the <see cref="Snap.Windows.WinUI.Common.Views.Common.ParentEditorPage" />
/// </summary>
/// <seealso cref="Snap.Windows.WinUI.Common.Views.Common.ParentEditorPage" />
public sealed partial class ChangeAccessMethodParametersView
{
	/// <summary>
	/// The binding description
	/// </summary>
	private static readonly SimpleOneWayBindingDescription<ChangeAccessMethodParametersView, ChangeAccessMethodParametersViewModel> BindingDescription;

	/// <summary>
	/// The binding context
	/// </summary>
	private SimpleOneWayBindingContext<ChangeAccessMethodParametersView, ChangeAccessMethodParametersViewModel> _bindingContext;

	/// <summary>
	/// Initializes the static binding description.
	/// </summary>
	static ChangeAccessMethodParametersView()
	{
		var description = new SimpleOneWayBindingDescription<ChangeAccessMethodParametersView, ChangeAccessMethodParametersViewModel>();
		// Binds the view model's SubEditorViewModel to the view's property of the same name.
		description.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);
		BindingDescription = description;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ChangeAccessMethodParametersView" /> class.
	/// </summary>
	public ChangeAccessMethodParametersView()
	{
		InitializeComponent();
		// This handler is removed again in Dispose.
		ListView.SelectionChanged += ListView_SelectionChanged;
	}

	/// <summary>
	/// Gets the view model.
	/// </summary>
	/// <value>The view model.</value>
	public new ChangeAccessMethodParametersViewModel ViewModel => (ChangeAccessMethodParametersViewModel) DataContext;

	/// <inheritdoc />
	protected override void InitializeBindings()
	{
		_bindingContext?.Dispose();
		_bindingContext = null;
		_bindingContext = new SimpleOneWayBindingContext<ChangeAccessMethodParametersView, ChangeAccessMethodParametersViewModel>(this, ViewModel, BindingDescription, true);
	}

	/// <inheritdoc />
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			ListView.SelectionChanged -= ListView_SelectionChanged;
			_bindingContext?.Dispose();
			_bindingContext = null;
		}

		base.Dispose(disposing);
	}

	/// <summary>
	/// Handles the <see cref="E:SelectionChanged" /> event.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="args">The <see cref="SelectionChangedEventArgs" /> instance containing the event data.</param>
	private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs args)
	{
		// Clearing the selection below raises this event again with nothing added, and that pass
		// returns here.
		if (args.AddedItems?.FirstOrDefault() is not ListViewItem listViewItem)
		{
			return;
		}

		// Only items whose Tag holds a ChangeAccessMethodParametersSubEditor value from the markup
		// open a sub-editor. The section header sets no Tag.
		if (listViewItem.Tag != null)
		{
			ViewModel.ShowSubEditor((ChangeAccessMethodParametersSubEditor) listViewItem.Tag);
		}

		// The list acts as a set of buttons. Clearing the selection lets the same row be picked
		// again, because picking an already selected row would not raise SelectionChanged.
		listViewItem.IsSelected = false;
	}

}
