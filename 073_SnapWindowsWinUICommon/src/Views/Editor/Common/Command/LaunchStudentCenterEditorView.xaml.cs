/*
 * Lets the user pick a student center activity from a grid, and marks the pick with a checkmark
 * inside the chosen item's container rather than with grid selection. A click writes the clicked
 * item's activity name to the view model. A one-way binding maps the view model's ActivityName
 * onto this view's ActivityName, whose setter redraws the checkmarks. Container content changes
 * either schedule a delayed first pass over all items or, once a match has been found, set the
 * checkmark on each realized container. Disposal unhooks the grid events and releases the binding
 * and the data context handler.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command
{
	public sealed partial class LaunchStudentCenterEditorView : IDataContextHandlerOwner, IUnconventionalDisposable, IDisposable
	{
		private static readonly SimpleOneWayBindingDescription<LaunchStudentCenterEditorView, LaunchStudentCenterEditorViewModel> BindingDescription = new()
		{
			{v => v.ActivityName, vm => vm.ActivityName},
		};

		private string _activityName;
		private SimpleOneWayBindingContext<LaunchStudentCenterEditorView, LaunchStudentCenterEditorViewModel> _bindingContext;
		/// <summary>
		/// Set only when UpdateSelection finds a matching item; until then every container change
		/// schedules another delayed pass.
		/// </summary>
		private bool _initializedSelection;

		public LaunchStudentCenterEditorView(LaunchStudentCenterEditorViewModel viewModel)
		{
			InitializeComponent();

			// UWP ListView items can be selected easily by setting the SelectedItem to
			// the ListView.  WinUI GridView does not do that so we are setting the
			// checkmark on the selected item.

			ActivitiesGridView.ItemClick += OnActivityClicked;
			ActivitiesGridView.ContainerContentChanging += OnContainerContentChanging;
			DataContextHandler = new DataContextHandler(this, viewModel);
		}

		public LaunchStudentCenterEditorViewModel ViewModel => (LaunchStudentCenterEditorViewModel)DataContext;

		public string ActivityName
		{
			get => _activityName;
			set
			{
				_activityName = value;
				UpdateSelection(_activityName);
			}
		}

		public DataContextHandler DataContextHandler { get; }

		public void HandleNewDataContext()
		{
			// The old binding context is disposed before a new one is created, so one binding per
			// data context feeds ActivityName.
			_bindingContext?.Dispose();
			_bindingContext = null;
			_bindingContext = new SimpleOneWayBindingContext<LaunchStudentCenterEditorView, LaunchStudentCenterEditorViewModel>(
				this,
				ViewModel,
				BindingDescription,
				true);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void UnconventionalDispose()
		{
			Dispose(true, true);
		}

		/// <summary>
		/// Both public paths pass disposing as true; the second flag is only forwarded to the data
		/// context handler.
		/// </summary>
		private void Dispose(bool disposing, bool unconventionalDispose = false)
		{
			if (disposing)
			{
				ActivitiesGridView.ItemClick -= OnActivityClicked;
				ActivitiesGridView.ContainerContentChanging -= OnContainerContentChanging;
				_bindingContext?.Dispose();
				_bindingContext = null;
				DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
			}
		}

		private void OnActivityClicked(object sender, ItemClickEventArgs e)
		{
			if (e.ClickedItem is not StudentCenterActivityItem activityItem)
			{
				return;
			}

			ViewModel.ActivityName = activityItem.ActivityName;
		}

		private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
		{
			// Until a match is found, each event starts a one-shot 100 ms timer that retries
			// UpdateSelection with the view model's current name.
			if (!_initializedSelection)
			{
				// Set the selection check mark after everything has been loaded.
				var selectTimer = new DispatcherTimer
				{
					Interval = TimeSpan.FromMilliseconds(100),
				};

				selectTimer.Tick += (s, o) =>
				{
					UpdateSelection(ViewModel?.ActivityName);
					selectTimer.Stop();
				};

				selectTimer.Start();
			}
			else if (!args.InRecycleQueue && args.ItemContainer is GridViewItem container && args.Item is StudentCenterActivityItem item)
			{
				// Recycled containers are skipped; a realized container shows its checkmark only
				// when its item's name matches the view model's, ignoring case.
				var checkmark = container.FindChild("Checkmark");
				if (checkmark != null)
				{
					checkmark.Visibility = item.ActivityName != null && item.ActivityName.Equals(ViewModel?.ActivityName, StringComparison.OrdinalIgnoreCase)
						? Visibility.Visible
						: Visibility.Collapsed;
				}
			}
		}

		private void UpdateSelection(string activityName)
		{
			// With no items or no chosen name, nothing changes and existing checkmarks stay as
			// they are.
			if (ActivitiesGridView?.Items == null || activityName == null)
			{
				return;
			}

			// Counts positions in Items for ContainerFromIndex; it increments before the null
			// check, so items A, a nameless one, then C put C at index 2.
			var index = -1;
			foreach (StudentCenterActivityItem item in ActivitiesGridView.Items)
			{
				index++;
				if (item?.ActivityName == null)
				{
					continue;
				}

				var isSelectedItem = item.ActivityName.Equals(activityName, StringComparison.OrdinalIgnoreCase);
				if (isSelectedItem)
				{
					_initializedSelection = true;
					ActivitiesGridView.ScrollIntoView(item);
				}

				// Only realized items have containers, so off-screen items get their checkmark
				// later in OnContainerContentChanging.
				var container = ActivitiesGridView.ContainerFromIndex(index) as GridViewItem;
				if (container != null)
				{
					var checkmark = container.FindChild("Checkmark");
					if (checkmark != null)
					{
						checkmark.Visibility = isSelectedItem
							? Visibility.Visible
							: Visibility.Collapsed;
					}
				}
			}
		}
	}
}
