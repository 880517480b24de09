/*
 * Shows a share dialog whose content is a grid of share targets, driven by a ShareDialogViewModel
 * held in the data context. A one-way binding, rebuilt each time bindings initialise, pushes the
 * view model's native share dialog model into this view. The view then opens a native share dialog
 * against the parent window, or disposes it when the model becomes null. Once loaded, the grid
 * gets the view model's grid data and a factory that builds views for share-specific items.
 */
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Content;

public sealed partial class ShareDialogView : AccessibleSnapDialog
{
    /// <summary>
    /// Shared by every instance. The static constructor fills it with a single property mapping.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ShareDialogView, ShareDialogViewModel> BindingDescription;


    private SimpleOneWayBindingContext<ShareDialogView, ShareDialogViewModel>? _bindingContext;

    private NativeShareDialogView? _nativeShareDialog;


    public ShareDialogView(ShareDialogViewModel viewModel)
    {
        InitializeComponent();

        DataContextHandler.DataContext = viewModel;
    }


    public ShareDialogViewModel ViewModel => (ShareDialogViewModel)DataContextHandler.DataContext;

    /// <summary>
    /// The getter reads from the view model rather than the native dialog field. The setter is
    /// meant to be fed by the binding.
    /// </summary>
    public NativeShareDialogViewModel? NativeShareDialogViewModel
    {
        get => ViewModel?.NativeShareDialogViewModel;
        set
        {
            if (value is null)
            {
                _nativeShareDialog?.Dispose();
                _nativeShareDialog = null;
            }
            else
            {
                _nativeShareDialog = new NativeShareDialogView(value, this.GetParentWindow());
            }
        }
    }


    protected override void InitializeBindings()
    {
        // Any earlier binding is disposed first, so repeated calls never leave two contexts
        // pushing values.
        _bindingContext?.Dispose();
        _bindingContext = null;

        if (ViewModel is not null)
        {
            _bindingContext = new SimpleOneWayBindingContext<ShareDialogView, ShareDialogViewModel>(this, ViewModel, BindingDescription, true);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _bindingContext?.Dispose();
            _bindingContext = null;

            GridView.Dispose();
            _nativeShareDialog = null;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// The page set model may be null. In that case no Loading or Visible state is reported.
    /// </summary>
    protected override void NotifyPageUiStateChangeBegin()
    {
        ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(PageUiState.Loading, default);
    }

    protected override void NotifyPageUiStateChangeEnd()
    {
        ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(PageUiState.Visible, default);
    }

    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);

        // The factory delegate is assigned before the grid model, so it is already in place when
        // the grid receives its items.
        GridView.CreateGridItemViewDelegate = CreateGridItemView;
        GridView.ViewModel = ViewModel.GridViewModel;
    }

    private FrameworkElement CreateGridItemView(IGridItem gridItem, ContainerVisual parentVisual, IAccessZoomHandler? handler)
    {
        if (gridItem is ShareOtherButtonViewModel shareOtherButton)
        {
            return new ShareOtherButtonView(shareOtherButton);
        }
        if (gridItem is ReadOnlyShareTargetViewModel shareTarget)
        {
            return new ReadOnlyShareTargetView(shareTarget, handler);
        }

        // This method is passed back in, so the common factory can build nested items through the
        // same share-specific rules.
        return CommonGridItemFactory.FactoryGridItemView(gridItem, parentVisual, handler, CreateGridItemView);
    }


    static ShareDialogView()
    {
        var description = new SimpleOneWayBindingDescription<ShareDialogView, ShareDialogViewModel>();

        description.Add(v => v.NativeShareDialogViewModel, vm => vm.NativeShareDialogViewModel);

        BindingDescription = description;
    }
}
