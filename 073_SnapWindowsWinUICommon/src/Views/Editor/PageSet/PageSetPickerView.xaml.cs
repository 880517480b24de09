/*
 * Shows a list of page sets, marks the current one with a check icon, and turns view-model state
 * into flyouts anchored on buttons inside list items. A one-way binding context copies the view
 * model's Value and its three chooser or info view models into this view's properties. Each setter
 * hides and disposes the previous flyout and view model, then builds and shows a new one. The list
 * never keeps a selection: a pick is forwarded to ViewModel.Value and cleared. At most one item
 * shows a delete confirmation at a time.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Windows.Input;
using MvvmCross.Base;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.EntityModel;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Storage.Pickers;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet
{
	public sealed partial class PageSetPickerView
	{
		/// <summary>
		/// Static cache shared by every instance, resolved from the container on first read of
		/// GlobalSettings.
		/// </summary>
		private static IGlobalSettings _globalSettings;

		private static IGlobalSettings GlobalSettings => _globalSettings ??= CoreIoc.Provider.Resolve<IGlobalSettings>();

		/// <summary>
		/// Static so all instances share one mapping; each pair copies a view-model property into
		/// the matching view property, so changes arrive through the setters below.
		/// </summary>
		private static readonly SimpleOneWayBindingDescription<PageSetPickerView, PageSetPickerViewModel> BindingDescription =
			new SimpleOneWayBindingDescription<PageSetPickerView, PageSetPickerViewModel>()
				.Add(v => v.SelectedPageSet, vm => vm.Value)
				.Add(v => v.SaveDestinationChooserViewModel, vm => vm.SaveDestinationChooserViewModel)
				.Add(v => v.ShareDestinationChooserViewModel, vm => vm.ShareDestinationChooserViewModel)
				.Add(v => v.SyncInfoViewModel, vm => vm.SyncInfoViewModel);

		private SimpleOneWayBindingContext<PageSetPickerView, PageSetPickerViewModel> _bindingContext;

		/// <summary>
		/// The item currently showing a delete confirmation, or null when none is pending.
		/// </summary>
		private DeletableListViewItemContent _itemPendingDelete;
		private ExportPackageDestinationChooserViewModel _saveDestinationChooserViewModel;
		private MenuFlyout _savePageSetFlyout;
		private IPageSetDescriptor _selectedPageSet;
		private ExportPackageDestinationChooserViewModel _shareDestinationChooserViewModel;
		private MenuFlyout _sharePageSetFlyout;
		private FlyoutBase _syncFlyout;
		private PageSetDescriptionDialogViewModel _syncInfoViewModel;
		public string PowerUserLinkPageSetTitle { get; } = "Link Page Set (Power User)";

		public PageSetPickerViewModel ViewModel => (PageSetPickerViewModel) DataContext;

		public IPageSetDescriptor SelectedPageSet
		{
			get => _selectedPageSet;
			// Moves the check icon from the old descriptor's container to the new one; containers
			// not yet realized are handled later in OnContainerContentChanging.
			set
			{
				SetCheckVisibility(_selectedPageSet, visible: false);
				_selectedPageSet = value;
				SetCheckVisibility(_selectedPageSet, visible: true);
			}
		}

		public ICommand DeleteCommand { get; }
		public ICommand PowerUserLinkPageSetCommand { get; }

		public bool PowerUserLinkPageSetVisible => GlobalSettings.PowerUser.IsEnabled;

		public ExportPackageDestinationChooserViewModel SaveDestinationChooserViewModel
		{
			get => _saveDestinationChooserViewModel;
			set
			{
				// Skipping an unchanged value avoids disposing the still-current chooser and
				// reopening the same menu.
				if (_saveDestinationChooserViewModel == value)
					return;

				_savePageSetFlyout?.Hide();
				_savePageSetFlyout = null;

				_saveDestinationChooserViewModel?.DisposeIfDisposable();
				_saveDestinationChooserViewModel = value;

				if (_saveDestinationChooserViewModel == null)
					return;

				_savePageSetFlyout = new MenuFlyout();

				// One entry per option, each running SelectItemCommand with that option as
				// parameter, followed by a separator and a cancel entry.
				foreach (var enumItem in value.ValueOptions)
				{
					_savePageSetFlyout.Items.Add(new MenuFlyoutItem
					{
						Text = enumItem.FriendlyName,
						Command = value.SelectItemCommand,
						CommandParameter = enumItem
					});
				}

				_savePageSetFlyout.Items.Add(new MenuFlyoutSeparator());
				_savePageSetFlyout.Items.Add(new MenuFlyoutItem
				{
					Text = _saveDestinationChooserViewModel.CancelLabel,
					Command = _saveDestinationChooserViewModel.CancelCommand
				});

				// Any close, including a light dismiss, runs CancelCommand on this menu's chooser
				// while it is still the current one.
				_savePageSetFlyout.Closed += (sender, o) =>
				{
					if (_saveDestinationChooserViewModel == value)
						value.CancelCommand?.Execute(null);
				};

				// The menu opens from the SaveButton inside the container whose item matches the
				// chooser's PageSet.
				_savePageSetFlyout.ShowAt(FindItemByValue(_saveDestinationChooserViewModel.PageSet).FindChild("SaveButton"));
			}
		}

		/// <summary>
		/// Same flow as the save chooser, anchored on ShareButton.
		/// </summary>
		public ExportPackageDestinationChooserViewModel ShareDestinationChooserViewModel
		{
			get => _shareDestinationChooserViewModel;
			set
			{
				if (_shareDestinationChooserViewModel == value)
					return;

				_sharePageSetFlyout?.Hide();
				_sharePageSetFlyout = null;

				_shareDestinationChooserViewModel?.DisposeIfDisposable();
				_shareDestinationChooserViewModel = value;

				if (_shareDestinationChooserViewModel == null)
					return;

				_sharePageSetFlyout = new MenuFlyout();

				foreach (var enumItem in value.ValueOptions)
				{
					_sharePageSetFlyout.Items.Add(new MenuFlyoutItem
					{
						Text = enumItem.FriendlyName,
						Command = value.SelectItemCommand,
						CommandParameter = enumItem
					});
				}

				_sharePageSetFlyout.Items.Add(new MenuFlyoutSeparator());
				_sharePageSetFlyout.Items.Add(new MenuFlyoutItem
				{
					Text = _shareDestinationChooserViewModel.CancelLabel,
					Command = _shareDestinationChooserViewModel.CancelCommand
				});

				_sharePageSetFlyout.Closed += (sender, o) =>
				{
					// The check means closing an outdated menu after the chooser has been replaced
					// or cleared does not cancel the newer one.
					if (_shareDestinationChooserViewModel == value)
						value.CancelCommand?.Execute(null);
				};

				_sharePageSetFlyout.ShowAt(FindItemByValue(_shareDestinationChooserViewModel.PageSet).FindChild("ShareButton"));
			}
		}

		public PageSetDescriptionDialogViewModel SyncInfoViewModel
		{
			get => _syncInfoViewModel;
			set
			{
				if (_syncInfoViewModel == value)
					return;

				_syncFlyout?.Hide();
				_syncFlyout = null;

				_syncInfoViewModel?.DisposeIfDisposable();
				_syncInfoViewModel = value;

				if (_syncInfoViewModel == null)
					return;

				// Without SelectedCommand a plain wrapping text flyout is shown; with one, the
				// text becomes a single clickable menu item that runs that command.
				if (_syncInfoViewModel.SelectedCommand == null)
				{
					_syncFlyout = new Flyout
					{
						Content = new TextBlock
						{
							MaxWidth = 350,
							TextWrapping = TextWrapping.WrapWholeWords,
							Text = _syncInfoViewModel.Text,
						}
					};
				}
				else
				{
					var menuFlyout = new MenuFlyout();
					_syncFlyout = menuFlyout;
					menuFlyout.Items.Add(new MenuFlyoutItem
					{
						MaxWidth = 350,
						Text = _syncInfoViewModel.Text,
						Command = _syncInfoViewModel.SelectedCommand,
						Style = Application.Current.Resources["WordWrapMenuFlyoutItemStyle"] as Style
					});
				}

				// Closing, by any means, runs CloseCommand only while this info view model is
				// still current.
				_syncFlyout.Closed += (sender, o) =>
				{
					if (_syncInfoViewModel == value)
						value.CloseCommand?.Execute(null);
				};

				_syncFlyout.ShowAt(FindItemByValue(_syncInfoViewModel.Descriptor).FindChild("SyncButton"));
			}
		}

		public PageSetPickerView()
		{
			InitializeComponent();
			// Both handlers are detached again in Dispose.
			PageSetListView.SelectionChanged += OnSelectionChanged;
			PageSetListView.ContainerContentChanging += OnContainerContentChanging;
			DeleteCommand = new MvxCommand<DeletableListViewItemContent>(OnDeleteClicked);
			PowerUserLinkPageSetCommand = new MvxAsyncCommand(ShowLinkPageSetFileBrowser);
		}

		protected override void InitializeBindings()
		{
			// Disposing the previous context first keeps only one context writing into this view
			// when bindings are set up again.
			_bindingContext?.Dispose();
			_bindingContext = null;
			_bindingContext = new SimpleOneWayBindingContext<PageSetPickerView, PageSetPickerViewModel>(this, ViewModel, BindingDescription);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				PageSetListView.SelectionChanged -= OnSelectionChanged;
				PageSetListView.ContainerContentChanging -= OnContainerContentChanging;

				// Only realized containers can be reached here, so only their
				// RequestCancelPendingDeletion subscriptions are removed.
				for (var i = 0; i < PageSetListView.Items.Count; i++)
				{
					if (!(PageSetListView.ContainerFromIndex(i) is ListViewItem listViewItem))
						continue;

					if (listViewItem.FindChild("PageListItemContent") is not DeletableListViewItemContent content)
						continue;

					content.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
				}

				_savePageSetFlyout?.Hide();
				_savePageSetFlyout = null;

				_saveDestinationChooserViewModel?.DisposeIfDisposable();
				_saveDestinationChooserViewModel = null;

				_sharePageSetFlyout?.Hide();
				_sharePageSetFlyout = null;

				_shareDestinationChooserViewModel?.DisposeIfDisposable();
				_shareDestinationChooserViewModel = null;

				_syncFlyout?.Hide();
				_syncFlyout = null;

				_syncInfoViewModel?.DisposeIfDisposable();
				_syncInfoViewModel = null;

				_bindingContext?.Dispose();
				_bindingContext = null;
			}

			base.Dispose(disposing);
		}

		private void OnDeleteClicked(DeletableListViewItemContent content)
		{
			// Dismisses any earlier confirmation first, keeping at most one pending item.
			CancelDeleteConfirmation();
			_itemPendingDelete = content;
			_itemPendingDelete.ShowDeleteConfirmation();
		}

		/// <summary>
		/// Returns true when a pending confirmation was dismissed; OnSelectionChanged uses this to
		/// swallow that click.
		/// </summary>
		private bool CancelDeleteConfirmation()
		{
			if (_itemPendingDelete == null)
				return false;

			_itemPendingDelete.CancelDeleteConfirmation();
			_itemPendingDelete = null;
			return true;
		}

		private void SetCheckVisibility(ListViewItem listViewItem, bool visible)
		{
			if (listViewItem?.FindChild("CheckIcon") is SymbolIcon checkIcon)
				checkIcon.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}

		private void SetCheckVisibility(IPageSetDescriptor selectedPageSet, bool visible)
		{
			SetCheckVisibility(FindItemByValue(selectedPageSet), visible);
		}

		/// <summary>
		/// Matches items by Descriptor.Equals; returns null when the list has no items, nothing
		/// matches, or the matching item has no container.
		/// </summary>
		private ListViewItem FindItemByValue(IPageSetDescriptor selectedPageSet)
		{
			if (PageSetListView.Items == null)
				return null;

			var item = PageSetListView.Items.FirstOrDefault(info => ((PageSetItemInfo)info).Descriptor.Equals(selectedPageSet));

			if (item == null)
				return null;

			return PageSetListView.ContainerFromItem(item) as ListViewItem;
		}

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A click while a confirmation is pending only dismisses it: with item A pending,
			// tapping B cancels A and leaves Value unchanged.
			if (!CancelDeleteConfirmation() && PageSetListView.SelectedItem is PageSetItemInfo item)
				ViewModel.Value = item.Descriptor;

			// Clearing the selection lets the same item be picked again; the selected state is
			// shown by the check icon instead.
			PageSetListView.SelectedIndex = -1;
		}

		public void OnContainerContentChanging(object sender, ContainerContentChangingEventArgs args)
		{
			var listViewItem = args.ItemContainer as ListViewItem;
			var pageSetItemInfo = args.Item as PageSetItemInfo;

			// Containers are reused for different items, so the check icon is recomputed whenever
			// a container receives an item.
			var isItemContainerSelected = pageSetItemInfo != null && pageSetItemInfo.Descriptor.Equals(SelectedPageSet);
			SetCheckVisibility(listViewItem, isItemContainerSelected);

			if (args.ItemContainer == null)
				return;

			if (args.ItemContainer.FindChild("PageListItemContent") is DeletableListViewItemContent content)
			{
				// A container with no item is being cleared for reuse, so its handler is detached;
				// one with an item gets it attached.
				var isItemAvailable = PageSetListView.ItemFromContainer(args.ItemContainer) != null;

				if (isItemAvailable)
					content.RequestCancelPendingDeletion += OnRequestCancelPendingDeletion;
				else
					content.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
			}
		}

		/// <summary>
		/// Lets an item's content ask the view to dismiss the pending confirmation.
		/// </summary>
		private void OnRequestCancelPendingDeletion(object sender, EventArgs e)
		{
			CancelDeleteConfirmation();
		}

		private async Task ShowLinkPageSetFileBrowser()
		{
			var openPicker = new FileOpenPicker
			{
				SuggestedStartLocation = PickerLocationId.DocumentsLibrary
			};
			// Only files with the page set extension are offered; InitializeForWindow ties the
			// picker to the hosting window's handle.
			openPicker.FileTypeFilter.Add(LocalUserService.PageSetFileExtension);
			openPicker.InitializeForWindow(this.GetParentWindow());

			var file = await openPicker.PickSingleFileAsync();
			// A cancelled picker yields no file, so nothing is linked.
			if (string.IsNullOrWhiteSpace(file?.Path))
				return;

			ViewModel.TryPowerUserLinkPageSet(new LocalPageSetDescriptor(file.Path));
		}
	}
}
