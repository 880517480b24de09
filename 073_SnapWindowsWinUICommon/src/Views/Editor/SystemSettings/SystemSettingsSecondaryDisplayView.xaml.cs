/*
 * Lets the user choose how a secondary display updates and which partner-window indicator it uses,
 * and switch that display on or off. Taps on list items and the power toggle write the choice into
 * the view model. A static binding description pairs the view's SecondaryDisplayMode and
 * SecondaryDisplayIndicatorStyle with the view-model properties of the same names. The setters of
 * those two properties show a right adornment only on the list item that matches the current
 * value. InitializeBindings rebuilds the binding context, and Dispose detaches both event handlers
 * and drops that context.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Core.ViewModels.Editor.SystemSettings;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.SystemSettings;

public sealed partial class SystemSettingsSecondaryDisplayView : EditorPage
{
	/// <summary>
	/// Built once in the static constructor and shared by every instance of this view.
	/// </summary>
	private static readonly SimpleOneWayBindingDescription<SystemSettingsSecondaryDisplayView, SystemSettingsSecondaryDisplayViewModel> BindingDescription;
	private SimpleOneWayBindingContext<SystemSettingsSecondaryDisplayView, SystemSettingsSecondaryDisplayViewModel> _bindingContext;
	private SecondaryDisplayIndicatorStyle _secondaryDisplayIndicatorStyle;
	private SecondaryDisplayMode _secondaryDisplayMode;

	public SystemSettingsSecondaryDisplayView()
	{
		InitializeComponent();
		ListView.SelectionChanged += ListViewSelectionChanged;
		PartnerWindowTogglePowerListItem.Toggled += PartnerWindowPowerOnToggled;
	}

	/// <summary>
	/// A cast rather than "as", so a DataContext of another type throws here, while a null
	/// DataContext yields null.
	/// </summary>
	public SystemSettingsSecondaryDisplayViewModel ViewModel => (SystemSettingsSecondaryDisplayViewModel)base.DataContext;

	public SecondaryDisplayMode SecondaryDisplayMode
	{
		get
		{
			return _secondaryDisplayMode;
		}
		set
		{
			_secondaryDisplayMode = value;
			// Only the two listed modes change the adornments; any other value is stored but
			// leaves both items showing what they showed before.
			switch (_secondaryDisplayMode)
			{
			case SecondaryDisplayMode.UpdateOnTyping:
				ShowSpokenTextListItem.RightAdornmentVisibility = Visibility.Collapsed;
				ShowMessageWindowTextListItem.RightAdornmentVisibility = Visibility.Visible;
				break;
			case SecondaryDisplayMode.UpdateOnSpeaking:
				ShowSpokenTextListItem.RightAdornmentVisibility = Visibility.Visible;
				ShowMessageWindowTextListItem.RightAdornmentVisibility = Visibility.Collapsed;
				break;
			}
		}
	}

	public SecondaryDisplayIndicatorStyle SecondaryDisplayIndicatorStyle
	{
		get
		{
			return _secondaryDisplayIndicatorStyle;
		}
		set
		{
			_secondaryDisplayIndicatorStyle = value;
			// As with the mode, an unlisted style is stored without touching either adornment.
			switch (_secondaryDisplayIndicatorStyle)
			{
			case SecondaryDisplayIndicatorStyle.Mirror:
				PartnerWindowMirrorIndicatorListItem.RightAdornmentVisibility = Visibility.Visible;
				PartnerWindowIconIndicatorListItem.RightAdornmentVisibility = Visibility.Collapsed;
				break;
			case SecondaryDisplayIndicatorStyle.Icon:
				PartnerWindowMirrorIndicatorListItem.RightAdornmentVisibility = Visibility.Collapsed;
				PartnerWindowIconIndicatorListItem.RightAdornmentVisibility = Visibility.Visible;
				break;
			}
		}
	}

	protected override void InitializeBindings()
	{
		base.InitializeBindings();
		// Disposing the previous context first keeps a repeated InitializeBindings call from
		// leaving an older context bound to this view.
		_bindingContext?.Dispose();
		_bindingContext = null;
		_bindingContext = new SimpleOneWayBindingContext<SystemSettingsSecondaryDisplayView, SystemSettingsSecondaryDisplayViewModel>(this, ViewModel, BindingDescription, true);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			ListView.SelectionChanged -= ListViewSelectionChanged;
			PartnerWindowTogglePowerListItem.Toggled -= PartnerWindowPowerOnToggled;
			_bindingContext?.Dispose();
			_bindingContext = null;
		}
		base.Dispose(disposing);
	}

	private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		// Only the first added item is acted on; a pure deselection, with no added items, returns
		// here.
		if (!(e.AddedItems?.FirstOrDefault() is ListViewItem listViewItem))
		{
			return;
		}
		if (listViewItem == ShowMessageWindowTextListItem)
		{
			ViewModel.SecondaryDisplayMode = SecondaryDisplayMode.UpdateOnTyping;
		}
		else if (listViewItem == ShowSpokenTextListItem)
		{
			ViewModel.SecondaryDisplayMode = SecondaryDisplayMode.UpdateOnSpeaking;
		}
		else if (listViewItem == PartnerWindowMirrorIndicatorListItem)
		{
			ViewModel.SecondaryDisplayIndicatorStyle = SecondaryDisplayIndicatorStyle.Mirror;
		}
		else if (listViewItem == PartnerWindowIconIndicatorListItem)
		{
			ViewModel.SecondaryDisplayIndicatorStyle = SecondaryDisplayIndicatorStyle.Icon;
		}
		// Clearing the selection lets the same item be tapped again and raise SelectionChanged
		// once more. The deselection it causes arrives with no added items and is skipped by the
		// check above.
		listViewItem.IsSelected = false;
	}

	private void PartnerWindowPowerOnToggled(object sender, RoutedEventArgs e)
	{
		// Reads the switch's value after the toggle rather than anything from the event args.
		ViewModel.SecondaryDisplayEnabled = PartnerWindowTogglePowerListItem.SwitchValue;
	}

	static SystemSettingsSecondaryDisplayView()
	{
		// Each Add pairs a view property with the view-model property it takes its value from.
		SimpleOneWayBindingDescription<SystemSettingsSecondaryDisplayView, SystemSettingsSecondaryDisplayViewModel> simpleOneWayBindingDescription = new SimpleOneWayBindingDescription<SystemSettingsSecondaryDisplayView, SystemSettingsSecondaryDisplayViewModel>();
		simpleOneWayBindingDescription.Add((SystemSettingsSecondaryDisplayView v) => v.SecondaryDisplayMode, (SystemSettingsSecondaryDisplayViewModel vm) => vm.SecondaryDisplayMode);
		simpleOneWayBindingDescription.Add((SystemSettingsSecondaryDisplayView v) => v.SecondaryDisplayIndicatorStyle, (SystemSettingsSecondaryDisplayViewModel vm) => vm.SecondaryDisplayIndicatorStyle);
		BindingDescription = simpleOneWayBindingDescription;
	}
}
