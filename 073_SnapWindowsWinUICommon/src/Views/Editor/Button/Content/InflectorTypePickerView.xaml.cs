/*
 * Lists inflector choices and marks the chosen one with a check icon inside its list item, rather
 * than by list selection. The static description binds the view model's Value one way to
 * SelectedInflector. A tap in the list writes the tapped inflector to Value. The check is kept in
 * step when SelectedInflector is set, when the page loads, and whenever the list fills or reuses a
 * container. Items are matched by inflector Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Button.Content;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.LanguageModel.Core;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button.Content;

public sealed partial class InflectorTypePickerView : EditorPage
{
	private static readonly SimpleOneWayBindingDescription<InflectorTypePickerView, InflectorTypePickerViewModel> BindingDescription;

	private SimpleOneWayBindingContext<InflectorTypePickerView, InflectorTypePickerViewModel> _bindingContext;

	private IInflector _selectedInflector;

	public InflectorTypePickerViewModel ViewModel => (InflectorTypePickerViewModel)base.DataContext;

	public IInflector SelectedInflector
	{
		get
		{
			return _selectedInflector;
		}
		set
		{
			// Clears the old item's check before the field changes. If that item has no container
			// yet, nothing happens here, and OnContainerContentChanging sets it correctly later.
			SetCheckVisibility(FindItemByValue(_selectedInflector), visible: false);
			_selectedInflector = value;
			SetCheckVisibility(FindItemByValue(_selectedInflector), visible: true);
		}
	}

	public InflectorTypePickerView()
	{
		InitializeComponent();
		InflectorTypePickerList.SelectionChanged += ListViewSelectionChanged;
		InflectorTypePickerList.ContainerContentChanging += OnContainerContentChanging;
	}

	static InflectorTypePickerView()
	{
		SimpleOneWayBindingDescription<InflectorTypePickerView, InflectorTypePickerViewModel> simpleOneWayBindingDescription = new SimpleOneWayBindingDescription<InflectorTypePickerView, InflectorTypePickerViewModel>();
		simpleOneWayBindingDescription.Add((InflectorTypePickerView v) => v.SelectedInflector, (InflectorTypePickerViewModel vm) => vm.Value);
		BindingDescription = simpleOneWayBindingDescription;
	}

	protected override void OnLoaded(object sender, RoutedEventArgs e)
	{
		base.OnLoaded(sender, e);
		// The setter may have run before any containers existed, so the check is applied again
		// once the page has loaded.
		SetCheckVisibility(FindItemByValue(_selectedInflector), visible: true);
	}

	protected override void InitializeBindings()
	{
		// Disposes any earlier context so rebinding never leaves two contexts attached.
		_bindingContext?.Dispose();
		_bindingContext = null;
		_bindingContext = new SimpleOneWayBindingContext<InflectorTypePickerView, InflectorTypePickerViewModel>(this, ViewModel, BindingDescription, true);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			InflectorTypePickerList.SelectionChanged -= ListViewSelectionChanged;
			InflectorTypePickerList.ContainerContentChanging -= OnContainerContentChanging;
			_bindingContext?.Dispose();
			_bindingContext = null;
		}
		base.Dispose(disposing);
	}

	private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (!(InflectorTypePickerList.SelectedItem is LocalizedInflectorWrapper localizedInflectorWrapper))
		{
			return;
		}
		ViewModel.Value = localizedInflectorWrapper.Inflector;
		// Clears the list's own selection so only the check icon shows the choice, and a later tap
		// on the same item changes the selection again.
		if (InflectorTypePickerList.ContainerFromItem(localizedInflectorWrapper) is ListViewItem listViewItem)
		{
			listViewItem.IsSelected = false;
		}
	}

	private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
	{
		ListViewItem listViewItem = args.ItemContainer as ListViewItem;
		LocalizedInflectorWrapper localizedInflectorWrapper = args.Item as LocalizedInflectorWrapper;
		// Containers are reused while scrolling, so each one is recomputed here. Two distinct
		// inflector instances with the same Name count as a match.
		bool visible = localizedInflectorWrapper != null && _selectedInflector != null && localizedInflectorWrapper.Inflector.Name == _selectedInflector.Name;
		SetCheckVisibility(listViewItem, visible);
	}

	private static void SetCheckVisibility(ListViewItem? listViewItem, bool visible)
	{
		// Finds the child named CheckIcon. A null container, or a child that is not a SymbolIcon,
		// is skipped silently.
		if ((listViewItem != null ? DependencyObjectExtensions.FindChild(listViewItem, "CheckIcon") : null) is SymbolIcon symbolIcon)
		{
			symbolIcon.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}
	}

	private ListViewItem? FindItemByValue(IInflector? inflector)
	{
		if (InflectorTypePickerList.Items == null)
		{
			return null;
		}
		// Returns null when no item matches or the match has no container yet. A null inflector
		// matches an item whose inflector or Name is null.
		return InflectorTypePickerList.ContainerFromItem(InflectorTypePickerList.Items.FirstOrDefault((object iw) => ((LocalizedInflectorWrapper)iw)?.Inflector?.Name == inflector?.Name)) as ListViewItem;
	}
}
