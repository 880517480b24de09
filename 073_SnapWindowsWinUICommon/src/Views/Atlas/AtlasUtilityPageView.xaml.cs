/*
 * Page partial that hosts one activity view inside ActivityContainer and sizes it.
 * InitializeBindings binds the page's ActivityViewModel and MaxSize to the page view model.
 * Setting ActivityViewModel tears down the previous activity view and its binding, then builds a
 * new view and a second binding. That second binding feeds PlayerViewModel and
 * FetchStatusViewModel, whose setters, like MaxSize's, only re-run UpdateFrames. Dispose releases
 * both bindings and the activity view.
 */
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Atlas;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Atlas;

public sealed partial class AtlasUtilityPageView
{
    /// <summary>
    /// Each field is disposed and then nulled, so a repeated Dispose call finds nothing left to
    /// release.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _bindingContext?.Dispose();
            _bindingContext = null;

            _activityBindingContext?.Dispose();
            _activityBindingContext = null;

            if (_activityView != null)
            {
                Content = null;
                _activityView.Dispose();
                _activityView = null;
            }
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Page-level bindings: ActivityViewModel and MaxSize on the page follow the page view model's
    /// properties of the same names.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<AtlasUtilityPageView, AtlasUtilityPageViewModel>
        BindingDescription = new()
        {
            { v => v.ActivityViewModel, vm => vm.ActivityViewModel },
            { v => v.MaxSize, vm => vm.MaxSize }
        };

    /// <summary>
    /// Activity-level bindings, built anew for each activity view model and used only as change
    /// signals for UpdateFrames.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<AtlasUtilityPageView, AtlasActivityViewModel>
        ActivityBindingDescription = new()
        {
            { v => v.PlayerViewModel, vm => vm.PlayerViewModel },
            { v => v.FetchStatusViewModel, vm => vm.FetchStatusViewModel }
        };

    private SimpleOneWayBindingContext<AtlasUtilityPageView, AtlasActivityViewModel> _activityBindingContext;

    private AtlasActivityView _activityView;

    private AtlasActivityViewModel _activityViewModel;

    private SimpleOneWayBindingContext<AtlasUtilityPageView, AtlasUtilityPageViewModel> _bindingContext;

    /// <summary>
    /// Upper bound for the activity view size, read by UpdateFrames.
    /// </summary>
    private BritezaSize _maxSize;

    public AtlasUtilityPageView(AtlasUtilityPageViewModel viewModel)
    {
        InitializeComponent();

        DataContextHandler.DataContext = viewModel;
    }

    public AtlasUtilityPageViewModel ViewModel => (AtlasUtilityPageViewModel)DataContext;

    public BritezaSize MaxSize
    {
        get => _maxSize;
        set
        {
            _maxSize = value;
            // Every size change re-runs layout; UpdateFrames does nothing while no activity view
            // model is set.
            UpdateFrames();
        }
    }

    public AtlasActivityViewModel ActivityViewModel
    {
        get => _activityViewModel;
        set
        {
            // The old binding is released first, so it stops signalling changes for the previous
            // view model before that view is removed.
            _activityBindingContext?.Dispose();
            _activityBindingContext = null;

            if (_activityView != null)
            {
                ActivityContainer.Children.Remove(_activityView);
                _activityView.Dispose();
                _activityView = null;
                // Title is cleared only when a previous view existed.
                Title = null;
            }

            _activityViewModel = value;
            // A null value leaves the page with no activity view until a non-null one is set.
            if (_activityViewModel == null)
                return;
            // UpdateFrames dereferences _activityView, so the view is created before the binding
            // that can trigger it.
            _activityView = new AtlasActivityView(_activityViewModel);
            _activityBindingContext =
                new SimpleOneWayBindingContext<AtlasUtilityPageView, AtlasActivityViewModel>(this,
                    _activityViewModel, ActivityBindingDescription, true);
            ActivityContainer.Children.Add(_activityView);
        }
    }

    public AtlasPlayerViewModel PlayerViewModel
    {
        get => _activityViewModel?.PlayerViewModel;
        // The value is ignored because the getter reads straight from _activityViewModel; the
        // assignment only triggers relayout.
        set => UpdateFrames();
    }

    public AtlasFetchStatusViewModel FetchStatusViewModel
    {
        get => _activityViewModel?.FetchStatusViewModel;
        set => UpdateFrames();
    }

    protected override void InitializeBindings()
    {
        base.InitializeBindings();

        // Disposing any earlier context keeps repeated InitializeBindings calls from leaving two
        // contexts writing to the page.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext =
            new SimpleOneWayBindingContext<AtlasUtilityPageView, AtlasUtilityPageViewModel>(this, ViewModel,
                BindingDescription, true);
    }

    protected override void NotifyPageUiStateChangeBegin()
    {
        ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(PageUiState.Loading, PageType.None);
        ViewModel?.ActivityViewModel.PageLoadCompleted();
    }

    protected override void NotifyPageUiStateChangeEnd()
    {
        ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(PageUiState.Visible, PageType.None);
    }

    protected override void HandleSizeChanged()
    {
        base.HandleSizeChanged();

        // The title limit depends on ActualWidth, so it is recomputed on every size change.
        SetTitleMaxWidth();
    }

    protected override void OnUpdateAccessibilityBounds()
    {
        base.OnUpdateAccessibilityBounds();

        if (CloseButton != null)
        {
            // Bounds are copied from CloseButton's current rectangle only when both the button and
            // the exit button data exist.
            if (ViewModel?.ExitButtonData != null)
                ViewModel.ExitButtonData.AccessibilityBounds = CloseButton.ToApplicationRect().ToBritezaAccessRect();
        }
    }

    private void UpdateFrames()
    {
        if (_activityViewModel == null)
            return;
        // The fetch status layout wins over the player layout. It is sized from MaxSize.Width
        // alone: a width of 800 gives a 600 by 200 view.
        if (_activityViewModel.FetchStatusViewModel != null)
        {
            _activityView.Width = MaxSize.Width * 0.75f;
            _activityView.Height = MaxSize.Width * 0.25f;
        }
        else if (_activityViewModel.PlayerViewModel != null)
        {
            // The offsets are the space the page uses around the activity view. With a 900×700
            // page, an 800×600 view and a MaxSize of 1000×800, the offsets are 100×100. That
            // leaves 900×700, which goes with the slide size to AspectHelper.CalcAspectSize.
            var horizontalOffset = (float)(ActualWidth - _activityView.Width);
            var verticalOffset = (float)(ActualHeight - _activityView.Height);
            var slideSize = _activityViewModel.PlayerViewModel.GetCurrentPageSize();
            var maxWidth = MaxSize.Width - horizontalOffset;
            var maxHeight = MaxSize.Height - verticalOffset;
            var viewSize = AspectHelper.CalcAspectSize(new BritezaSize(maxWidth, maxHeight), slideSize);
            _activityView.Width = viewSize.Width;
            _activityView.Height = viewSize.Height;
        }
    }

    private void SetTitleMaxWidth()
    {
        if (this.FindChild("CloseButton") is not Microsoft.UI.Xaml.Controls.Button closeButton)
            return;
        if (this.FindChild("TitleLabel") is not Microsoft.UI.Xaml.Controls.TextBlock titleLabel)
            return;

        // the maximum width of the title label is based on the width
        // of the close button (with the margin), and the difference
        // between that and the total width
        var closeButtonWidth =
            closeButton.ActualWidth + closeButton.Margin.Left + closeButton.Margin.Right; // button + margins
        // The close button's width is reserved on both sides. A 600-wide page with a 40-wide
        // button and 10 of margins gives a MaxWidth of 600 − 2×50 = 500.
        var maxWidth = ActualWidth - 2 * closeButtonWidth;

        // sanity check, check not to set the width to a negative value
        if (maxWidth > 0)
            titleLabel.MaxWidth = maxWidth;
    }
}
