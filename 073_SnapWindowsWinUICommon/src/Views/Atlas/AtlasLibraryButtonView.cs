/*
 * Adds an offline-availability badge to a library button element. AvailableOffline arrives through
 * a one-way binding to the view model. The badge visual is made only the first time the flag is
 * true and a visual tree exists; after that it is just shown or hidden. It is drawn at the top of
 * the button's root visuals, in the parent's selected-for-editing frame inflated by -1.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.Atlas;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Content;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Atlas;

// ReSharper disable VirtualMemberCallInConstructor
public class AtlasLibraryButtonView : ButtonElementView
{
    private static readonly SimpleOneWayBindingDescription<AtlasLibraryButtonView, AtlasLibraryButtonViewModel> ViewModelBindingDescription;
    private bool _availableOffline;
    private SimpleImageVisual _availableOfflineImageVisual;
    private SimpleOneWayBindingContext<AtlasLibraryButtonView, AtlasLibraryButtonViewModel> _viewModelBinding;

    public AtlasLibraryButtonView(ICompositionFactory composition, GridElementView parent, AtlasLibraryButtonViewModel viewModel) : base(composition, parent, viewModel)
    {
    }

    public bool AvailableOffline
    {
        get => _availableOffline;
        set
        {
            _availableOffline = value;
            // Before rendering, the stored flag is applied by OnVisualTreeCreated instead.
            if (HasRendered)
                UpdateAvailableOfflineImageState();
        }
    }

    protected override void OnVisualTreeCreated()
    {
        UpdateAvailableOfflineImageState();
    }

    protected override void OnInitializeBindings()
    {
        // The view's own binding is replaced before the base class binds its properties.
        _viewModelBinding?.Dispose();
        _viewModelBinding = null;

        var baseViewModel = ViewModel as AtlasLibraryButtonViewModel;
        _viewModelBinding = new SimpleOneWayBindingContext<AtlasLibraryButtonView, AtlasLibraryButtonViewModel>(this, baseViewModel, ViewModelBindingDescription);

        base.OnInitializeBindings();
    }

    private void CreateAvailableOfflineImageVisual()
    {
        if (AvailableOffline)
        {
            _availableOfflineImageVisual = new SimpleImageVisual(
                Composition,
                AtlasLibraryButtonViewModel.AvailableOfflineImage,
                CalcAvailableOfflineFrame());
            // Inserted at the top so it draws over the button's other visuals.
            Root.Children.InsertAtTop(_availableOfflineImageVisual.Visual);
        }
    }

    private BritezaRect CalcAvailableOfflineFrame() => Parent.ViewModel.ComputeSelectedForEditingFrame().Inflate(-1);

    private void UpdateAvailableOfflineImageState()
    {
        // A false flag never creates the visual; once made, the visual is only toggled and keeps
        // the frame it was first given.
        if (_availableOfflineImageVisual == null && AvailableOffline)
            CreateAvailableOfflineImageVisual();
        if (_availableOfflineImageVisual != null)
            _availableOfflineImageVisual.Visual.IsVisible = AvailableOffline;
    }

    protected override void Dispose(bool views, bool viewmodels)
    {
        // When views are disposed, the badge and this view's binding are released before the base
        // dispose.
        if (views)
        {
            _availableOfflineImageVisual?.Dispose();
            _availableOfflineImageVisual = null;

            _viewModelBinding?.Dispose();
            _viewModelBinding = null;
        }

        base.Dispose(views, viewmodels);
    }

    static AtlasLibraryButtonView()
    {
        ViewModelBindingDescription = new SimpleOneWayBindingDescription<AtlasLibraryButtonView, AtlasLibraryButtonViewModel>
                                      {
                                          { v => v.AvailableOffline, vm => vm.AvailableOffline }
                                      };
    }
}
