/*
 * Runs a settings page where the user picks how many scanning passes to make and what happens
 * after the last pass, using fixed list items as choices. A static one-way binding description
 * links the view model's ScanPasses and ScanPostPassAction to the properties of the same names
 * here. The setters of those properties show a right-side marker on the chosen item, and they hide
 * the after-passes items when passes are infinite. Taps on items become writes on the view model
 * only, so the markers change solely through the setters. InitializeBindings builds the binding
 * context, and Dispose removes both the tap handler and that context.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.Access.BasicAccess;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access;

public sealed partial class AccessMethodSettingScanningPassesView : EditorPage
{
    /// <summary>
    /// Shared by every instance of the page, so the view-to-view-model property pairs are described
    /// once, in the static constructor.
    /// </summary>
    private readonly static SimpleOneWayBindingDescription<AccessMethodSettingScanningPassesView, AccessMethodSettingScanningPassesViewModel> BindingDescription;
    /// <summary>
    /// Per-instance context, replaced on each InitializeBindings call and released in Dispose.
    /// </summary>
    private SimpleOneWayBindingContext<AccessMethodSettingScanningPassesView, AccessMethodSettingScanningPassesViewModel> _bindingContext;
    private ScanPasses _scanPasses;
    private ScanPostPassAction _scanPostPassAction;

    static AccessMethodSettingScanningPassesView()
    {
        BindingDescription = new SimpleOneWayBindingDescription<AccessMethodSettingScanningPassesView, AccessMethodSettingScanningPassesViewModel>();
        // Each Add pairs a property on this view with a property on the view model, which is the
        // pair that the one-way binding keeps in step.
        BindingDescription.Add(v => v.ScanPasses, vm => vm.ScanPasses);
        BindingDescription.Add(v => v.ScanPostPassAction, vm => vm.ScanPostPassAction);
    }

    public AccessMethodSettingScanningPassesView()
    {
        this.InitializeComponent();
        this.ListView.SelectionChanged += ListViewSelectionChanged;
    }

    /// <summary>
    /// A direct cast of DataContext, so it throws if DataContext holds another type and gives null
    /// when DataContext is null.
    /// </summary>
    public AccessMethodSettingScanningPassesViewModel ViewModel => (AccessMethodSettingScanningPassesViewModel)base.DataContext;

    public ScanPasses ScanPasses
    {
        get => _scanPasses;
        set
        {
            _scanPasses = value;
            // Infinite passes never reach an end, so the after-passes header and its two choices
            // are hidden and only the Infinite marker is shown.
            if (_scanPasses == ScanPasses.Infinite)
            {
                InfinitePassesItem.RightAdornmentVisibility = Visibility.Visible;
                OnePassItem.RightAdornmentVisibility = Visibility.Collapsed;
                TwoPassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                ThreePassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                FourPassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                AfterNPassesHeaderItem.Visibility = Visibility.Collapsed;
                ResumeAtTopItem.Visibility = Visibility.Collapsed;
                StopItem.Visibility = Visibility.Collapsed;
            }
            else
            {
                AfterNPassesHeaderItem.Visibility = Visibility.Visible;
                ResumeAtTopItem.Visibility = Visibility.Visible;
                StopItem.Visibility = Visibility.Visible;
                // Any value other than One to Four leaves the pass markers as they were, although
                // the after-passes items have already been made visible above.
                switch (_scanPasses)
                {
                    case ScanPasses.One:
                        InfinitePassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                        OnePassItem.RightAdornmentVisibility = Visibility.Visible;
                        TwoPassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                        ThreePassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                        FourPassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                        break;
                    case ScanPasses.Two:
                        InfinitePassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                        OnePassItem.RightAdornmentVisibility = Visibility.Collapsed;
                        TwoPassesItem.RightAdornmentVisibility = Visibility.Visible;
                        ThreePassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                        FourPassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                        break;
                    case ScanPasses.Three:
                        InfinitePassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                        OnePassItem.RightAdornmentVisibility = Visibility.Collapsed;
                        TwoPassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                        ThreePassesItem.RightAdornmentVisibility = Visibility.Visible;
                        FourPassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                        break;
                    case ScanPasses.Four:
                        InfinitePassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                        OnePassItem.RightAdornmentVisibility = Visibility.Collapsed;
                        TwoPassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                        ThreePassesItem.RightAdornmentVisibility = Visibility.Collapsed;
                        FourPassesItem.RightAdornmentVisibility = Visibility.Visible;
                        break;
                }
            }
        }
    }

    public ScanPostPassAction ScanPostPassAction
    {
        get => _scanPostPassAction;
        set
        {
            _scanPostPassAction = value;
            // Only Reset and Stop are handled, so any other value keeps both markers unchanged,
            // and the Reset case marks ResumeAtTopItem.
            switch (_scanPostPassAction)
            {
                case ScanPostPassAction.Reset:
                    ResumeAtTopItem.RightAdornmentVisibility = Visibility.Visible;
                    StopItem.RightAdornmentVisibility = Visibility.Collapsed;
                    break;
                case ScanPostPassAction.Stop:
                    ResumeAtTopItem.RightAdornmentVisibility = Visibility.Collapsed;
                    StopItem.RightAdornmentVisibility = Visibility.Visible;
                    break;
            }
        }
    }

    protected override void InitializeBindings()
    {
        // The previous context is disposed before a new one is built, so repeated calls leave only
        // one context active for this view.
        this._bindingContext?.Dispose();
        this._bindingContext = null;
        this._bindingContext = new SimpleOneWayBindingContext<AccessMethodSettingScanningPassesView, AccessMethodSettingScanningPassesViewModel>((AccessMethodSettingScanningPassesView)this, this.ViewModel, AccessMethodSettingScanningPassesView.BindingDescription, true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Detaches the handler attached in the constructor, so a disposed page no longer
            // writes to its view model.
            this.ListView.SelectionChanged -= ListViewSelectionChanged;
            this._bindingContext?.Dispose();
            this._bindingContext = null;
        }
        // The base cleanup runs last, after this page has released its own handler and binding.
        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only the first added item counts, and events with no added item, such as a deselection,
        // return here before any write is made.
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem item)
            return;
        if (item == InfinitePassesItem)
            ViewModel.ScanPasses = ScanPasses.Infinite;
        else if (item == OnePassItem)
            ViewModel.ScanPasses = ScanPasses.One;
        else if (item == TwoPassesItem)
            ViewModel.ScanPasses = ScanPasses.Two;
        else if (item == ThreePassesItem)
            ViewModel.ScanPasses = ScanPasses.Three;
        else if (item == FourPassesItem)
            ViewModel.ScanPasses = ScanPasses.Four;
        else if (item == ResumeAtTopItem)
            ViewModel.ScanPostPassAction = ScanPostPassAction.Reset;
        else if (item == StopItem)
            ViewModel.ScanPostPassAction = ScanPostPassAction.Stop;
        // Clearing the selection makes the items act like buttons, so tapping an already chosen
        // item raises SelectionChanged again. The deselection event this line causes has no added
        // item, so it exits at the check above.
        item.IsSelected = false;
    }
}
