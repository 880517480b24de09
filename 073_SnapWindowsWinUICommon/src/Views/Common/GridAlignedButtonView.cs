/*
 * Turns a grid-aligned button view model into a composition-drawn, accessible button by copying
 * the view model's values onto the base button's properties through a static one-way binding
 * table. A DataContextHandler holds the view model, and HandleNewDataContext moves the event
 * subscription and the binding from the old view model to the new one. Visuals are built only when
 * Loaded fires, using the parent visual and zoom handler kept from construction. Dispose undoes
 * the subscription and binding before the base class cleans up.
 */
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Access;
using System.Diagnostics.CodeAnalysis;
using Briteza.Access;

namespace Snap.Windows.WinUI.Common.Views.Common;

public class GridAlignedButtonView : AccessibleCompositionButton, IDataContextHandlerOwner, IReactiveAccessible
{
    /// <summary>
    /// The parent visual and zoom handler are stored rather than used here, because CreateVisuals
    /// runs only in OnLoaded.
    /// </summary>
    public GridAlignedButtonView(GridAlignedButtonViewModel viewModel, ContainerVisual parentVisual, IAccessZoomHandler accessZoomHandler)
    {
        _parentVisual = parentVisual;
        _accessZoomHandler = accessZoomHandler;
        DataContextHandler = new DataContextHandler(this, viewModel);
        Loaded += OnLoaded;
    }

    public GridAlignedButtonViewModel? ViewModel => (GridAlignedButtonViewModel?)DataContextHandler?.DataContext;

    /// <summary>
    /// Binding target for the view model's right-to-left flag. With a ContentOnly layout it also
    /// sets alignment, so true gives Right and false gives Left. Other layouts keep their
    /// alignment. The layout is only read when this setter runs, so a later layout change alone
    /// does not re-align.
    /// </summary>
    public bool GrammarIsRightToLeftProxy
    {
        get => GrammarIsRightToLeft;
        set
        {
            GrammarIsRightToLeft = value;

            if (SmartSymLayout == SmartSymLayout.ContentOnly)
                SmartSymHorizontalAlignment = GrammarIsRightToLeft ? BritezaHorizontalAlignment.Right : BritezaHorizontalAlignment.Left;
        }
    }

    public DataContextHandler? DataContextHandler { get; private set; }

    public void HandleNewDataContext()
    {
        if (ViewModel is not null)
            ViewModel.DoAccessSelectionSharpen -= OnDoAccessSelectionSharpen;

        // The old binding is disposed first so the previous view model stops pushing values into
        // this button.
        _bindingContext?.Dispose(); _bindingContext = null;

        // If the new data context is not a GridAlignedButtonViewModel, the button is left with no
        // binding and no sharpen subscription.
        if (DataContext is GridAlignedButtonViewModel viewModel)
        {
            viewModel.DoAccessSelectionSharpen += OnDoAccessSelectionSharpen;
            // With updateImmediately, the current view model values are applied now instead of
            // waiting for the next change.
            _bindingContext = new SimpleOneWayBindingContext<GridAlignedButtonView, GridAlignedButtonViewModel>(
                this, viewModel, BindingDescription, updateImmediately: true);
        }
    }

    public IAccessibilitySelectable? AccessibilitySelectable => ViewModel;

    [SuppressMessage("Reliability", "CA1806:Do not ignore method results", Justification = "The super call handles the \"disposing\" case.")]
    protected override void Dispose(bool disposing)
    {
        // Runs only for explicit disposal: the sharpen handler is removed from the view model,
        // then the binding and the handler are released.
        if (disposing)
        {
            if (ViewModel is not null)
                ViewModel.DoAccessSelectionSharpen -= OnDoAccessSelectionSharpen;

            _bindingContext?.Dispose(); _bindingContext = null;
            DataContextHandler?.Dispose(); DataContextHandler = null;
        }
        base.Dispose(disposing);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        CreateVisuals(_parentVisual, this.GetComposition(), _accessZoomHandler);
    }

    /// <summary>
    /// Passes the color from the view model's sharpen request on to the base button's sharpen
    /// effect.
    /// </summary>
    private void OnDoAccessSelectionSharpen(object? sender, AccessSelectionSharpenEventArgs e)
    {
        PerformAccessSelectionSharpen(e.Color);
    }

    /// <summary>
    /// Each entry pairs a button property with the view model property that feeds it one way. The
    /// table is shared by every instance.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<GridAlignedButtonView, GridAlignedButtonViewModel> BindingDescription = new()
    {
        { v => v.BackgroundColor, vm => vm.BackgroundColor },
        { v => v.BorderColor, vm => vm.BorderColor },
        { v => v.BorderWidth, vm => vm.BorderThickness },
        { v => v.TextColor, vm => vm.LabelColor },
        { v => v.FontKey, vm => vm.Font },
        { v => v.FontPointSize, vm => vm.FontPointSize },
        { v => v.CornerRadius, vm => vm.CornerRadius },
        { v => v.SmartSymLayout, vm => vm.SmartSymLayout },
        { v => v.GrammarIsRightToLeftProxy, vm => vm.GrammarIsRightToLeft },
        { v => v.Spacing, vm => vm.SmartSymSpacing },
        { v => v.MaxSmartSymSize, vm => vm.MaxSmartSymSize },
        { v => v.ButtonVisibilityState, vm => vm.ButtonVisibilityState },
        { v => v.Text, vm => vm.Label },
        { v => v.Image, vm => vm.Image },
        { v => v.ImagePadding, vm => vm.ImagePadding },
        { v => v.AccessHighlightInfo, vm => vm.AccessHighlightInfo },
        { v => v.Highlighted, vm => vm.Highlighted },
        { v => v.SingleTappedCommand, vm => vm.SingleTappedCommand },
        { v => v.XHighlightScale, vm =>  vm.XHighlightScale },
        { v => v.YHighlightScale, vm =>  vm.YHighlightScale },
    };

    private readonly IAccessZoomHandler _accessZoomHandler;
    private readonly ContainerVisual _parentVisual;
    private SimpleOneWayBindingContext<GridAlignedButtonView, GridAlignedButtonViewModel>? _bindingContext;
}
