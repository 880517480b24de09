/*
 * Lets the user pick a switch-scanning type from a list and shows only the option rows that fit
 * that type. View-model values flow one way into the page's ScanType and SubEditorViewModel
 * properties through a binding context that InitializeBindings rebuilds. Picking a row writes the
 * matching scan type back to the view model, and a row with a Tag also opens a sub-editor. Each
 * pick is deselected at once, so the same row can raise the event again.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Snap.Windows.WinUI.Common.Views.Common;
using BasicAccess = Briteza.Access.BasicAccess;
using Windows.UI.Core;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access;

public sealed partial class AccessMethodSettingScanningTypeView : ParentEditorPage
{
    /// <summary>
    /// Static, so every instance shares the same view-to-view-model property map, and each binding
    /// context is built from it.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<AccessMethodSettingScanningTypeView, AccessMethodSettingScanningTypeViewModel> BindingDescription = new()
    {
        { v => v.SubEditorViewModel, vm => vm.SubEditorViewModel },
        { v => v.ScanType, vm => vm.ScanType },
    };
    
    private SimpleOneWayBindingContext<AccessMethodSettingScanningTypeView, AccessMethodSettingScanningTypeViewModel>? _bindingContext;
    /// <summary>
    /// Backing field only; the setter refreshes row visibility whenever a value arrives.
    /// </summary>
    private BasicAccess.ScanType _scanType;

    public AccessMethodSettingScanningTypeView()
    {
        InitializeComponent();

        // Subscribed here and removed in Dispose.
        ListView.SelectionChanged += ListViewSelectionChanged;
    }

    public AccessMethodSettingScanningTypeViewModel? ViewModel => (AccessMethodSettingScanningTypeViewModel?)DataContext;

    public BasicAccess.ScanType ScanType
    {
        get => _scanType;
        // Each row's right adornment shows only on the row matching the value, and each option
        // group is visible only for its type. For example, OneSwitchDwell shows the
        // OneSwitchDwellItem adornment plus OneSwitch_OptionsItem and OneSwitch_PauseTime, because
        // both one-switch types share those rows; everything else collapses.
        set
        {
            _scanType = value;
            AutoscanItem.RightAdornmentVisibility = _scanType == BasicAccess.ScanType.AutoScan ? Visibility.Visible : Visibility.Collapsed;
            TwoSwitchItem.RightAdornmentVisibility = _scanType == BasicAccess.ScanType.TwoSwitch ? Visibility.Visible : Visibility.Collapsed;
            OneSwitchItem.RightAdornmentVisibility = _scanType == BasicAccess.ScanType.OneSwitch ? Visibility.Visible : Visibility.Collapsed;
            OneSwitchDwellItem.RightAdornmentVisibility = _scanType == BasicAccess.ScanType.OneSwitchDwell ? Visibility.Visible : Visibility.Collapsed;
            InverseItem.RightAdornmentVisibility = _scanType == BasicAccess.ScanType.Inverse ? Visibility.Visible : Visibility.Collapsed;
            
            Autoscan_OptionsItem.Visibility = _scanType == BasicAccess.ScanType.AutoScan ? Visibility.Visible : Visibility.Collapsed;
            Autoscan_SpeedItem.Visibility = _scanType == BasicAccess.ScanType.AutoScan ? Visibility.Visible : Visibility.Collapsed;
            Autoscan_TransTimeItem.Visibility = _scanType == BasicAccess.ScanType.AutoScan ? Visibility.Visible : Visibility.Collapsed;
            Autoscan_ScanAfterItem.Visibility = _scanType == BasicAccess.ScanType.AutoScan ? Visibility.Visible : Visibility.Collapsed;
            Autoscan_SpeakFullCue.Visibility = _scanType == BasicAccess.ScanType.AutoScan ? Visibility.Visible : Visibility.Collapsed;
            
            OneSwitch_OptionsItem.Visibility = _scanType == BasicAccess.ScanType.OneSwitch || _scanType == BasicAccess.ScanType.OneSwitchDwell ? Visibility.Visible : Visibility.Collapsed;
            OneSwitch_PauseTime.Visibility = _scanType == BasicAccess.ScanType.OneSwitch || _scanType == BasicAccess.ScanType.OneSwitchDwell ? Visibility.Visible : Visibility.Collapsed;
            Switch2Item.Visibility = _scanType == BasicAccess.ScanType.TwoSwitch ? Visibility.Visible : Visibility.Collapsed;
            
            Inverse_OptionsItem.Visibility = _scanType == BasicAccess.ScanType.Inverse ? Visibility.Visible : Visibility.Collapsed;
            Inverse_SpeedItem.Visibility = _scanType == BasicAccess.ScanType.Inverse ? Visibility.Visible : Visibility.Collapsed;
            Inverse_SpeakFullCue.Visibility = _scanType == BasicAccess.ScanType.Inverse ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    protected override void InitializeBindings()
    {
        // Disposes any earlier context first, so a second call leaves no stale binding still
        // feeding this view.
        _bindingContext?.Dispose();
        _bindingContext = null;
        
        _bindingContext = new(this, ViewModel, BindingDescription, true);
    }

    protected override void Dispose(bool disposing)
    {
        if(disposing)
        {
            ListView.SelectionChanged -= ListViewSelectionChanged;

            _bindingContext?.Dispose();
            _bindingContext = null;
        }
        
        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Guards against events that add no ListViewItem, including the deselection caused by
        // setting IsSelected to false at the end of this handler.
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem item)
        {
            return;
        }

        var orig = ScanType;
        // Starts from the current type, so a row that is not one of the five scan rows leaves the
        // type unchanged.
        var scanType = orig;
        
        if (item == AutoscanItem)
        {
            scanType = BasicAccess.ScanType.AutoScan;
        }
        else if (item == TwoSwitchItem)
        {
            scanType = BasicAccess.ScanType.TwoSwitch;
        }
        else if (item == OneSwitchItem)
        {
            scanType = BasicAccess.ScanType.OneSwitch;
        }
        else if (item == OneSwitchDwellItem)
        {
            scanType = BasicAccess.ScanType.OneSwitchDwell;
        }
        else if (item == InverseItem)
        {
            scanType = BasicAccess.ScanType.Inverse;
        }

        // Writes back only on a real change, so re-picking the current type does not assign it
        // again.
        if (orig != scanType)
        {
            ViewModel!.ScanType = scanType;
        }

        if (item.Tag is not null)
        {
            // The Tag must be an AmsScanTypeSubEditorType; a Tag of any other type throws on this
            // cast.
            ViewModel!.ShowSubEditor((AmsScanTypeSubEditorType) item.Tag);
        }

        // Clears the selection so the list works as a set of buttons, not a persistent choice.
        item.IsSelected = false;

    }
}
