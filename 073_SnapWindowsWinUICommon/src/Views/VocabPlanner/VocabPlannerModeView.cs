/*
 * A panel that hosts the child views of vocab planner mode and lays them out over one another. A
 * static one-way binding description maps each child view model on VocabPlannerModeViewModel to a
 * property here, and each setter builds, replaces or removes the matching child view. The ZIndex
 * constants decide which views draw on top. MeasureOverride and ArrangeOverride size and place the
 * views from the view model's SnapLayout rectangles. A pointer handler that also sees
 * already-handled presses closes the labels panel and clears predictions when the user presses
 * outside them.
 */
namespace Snap.Windows.WinUI.Common.Views.VocabPlanner;

using System;
using System.Linq.Expressions;
using Core.Common;
using Core.Models;
using Snap.Windows.WinUI.Common.Common;
using Core.Utilities;
using Core.ViewModels.VocabPlanner;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using PInvoke;
using Core.Ioc;
using Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using global::Windows.UI;
using Microsoft.UI.Xaml.Media;

public sealed class VocabPlannerModeView : Panel, IDisposable, IDataContextHandlerOwner
{
    #region Constants

    /// <summary>
    /// Stacking order for the child views; a higher value draws above a lower one, so the info
    /// overlay covers everything and the top bar, bottom bar and prediction views share the bottom
    /// layer.
    /// </summary>
    const int ContentZIndex = 0;
    const int SideBarLabelsZIndex = 1;
    const int SideBarZIndex = 2;
    const int ObfuscatorZIndex = 3;
    const int TipZIndex = 4;
    const int InfoOverlayZIndex = 5;

    #endregion


    #region Fields

    /// <summary>
    /// Built once in the static constructor and shared by every instance; each entry pairs a
    /// settable view property with the view model property whose value is pushed into it.
    /// </summary>
    static readonly SimpleOneWayBindingDescription<VocabPlannerModeView, VocabPlannerModeViewModel> BindingDescription;
    /// <summary>
    /// The delegate is kept in a field so that Dispose can pass the same instance to RemoveHandler.
    /// </summary>
    readonly PointerEventHandler _viewPointerPressedHandler;

    readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<VocabPlannerModeView>>();

    /// <summary>
    /// Rebuilt on each new data context and disposed in Dispose; while it exists, it pushes view
    /// model values into the properties below.
    /// </summary>
    SimpleOneWayBindingContext<VocabPlannerModeView, VocabPlannerModeViewModel>? _bindingContext;

    VocabPlannerBottomBarView? _vocabPlannerBottomBarView;
    VocabPlannerInfoOverlayView? _vocabPlannerInfoOverlayView;
    VocabPlannerOffObfuscatorView? _vocabPlannerOffObfuscatorView;
    VocabPlannerPredictionView? _vocabPlannerPredictionView;
    VocabPlannerSideBarLabelsView? _vocabPlannerSideBarLabelsView;
    VocabPlannerSideBarView? _vocabPlannerSideBarView;
    VocabPlannerTipView? _vocabPlannerTipView;
    VocabPlannerTopBarView? _vocabPlannerTopBarView;
    #endregion


    #region Constructors, Destructors, & Finalizers

    /// <summary>
    /// Each Add links a view property (left lambda) to the view model property that feeds it (right
    /// lambda). A new child view model must be added here, or its setter never runs.
    /// </summary>
    static VocabPlannerModeView()
    {
        var description = new SimpleOneWayBindingDescription<VocabPlannerModeView, VocabPlannerModeViewModel>();
        description.Add(v => v.VocabPlannerTopBarViewModel, vm => vm.VocabPlannerTopBarViewModel);
        description.Add(v => v.VocabPlannerOffObfuscatorViewModel, vm => vm.VocabPlannerOffObfuscatorViewModel);
        description.Add(v => v.VocabPlannerInfoOverlayViewModel, vm => vm.VocabPlannerInfoOverlayViewModel);
        description.Add(v => v.VocabPlannerTipViewModel, vm => vm.VocabPlannerTipViewModel);
        description.Add(v => v.VocabPlannerSideBarViewModel, vm => vm.VocabPlannerSideBarViewModel);
        description.Add(v => v.VocabPlannerBottomBarViewModel, vm => vm.VocabPlannerBottomBarViewModel);
        description.Add(v => v.VocabPlannerPredictionViewModel, vm => vm.VocabPlannerPredictionViewModel);
        description.Add(v => v.VocabPlannerSideBarLabelsViewModel, vm => vm.VocabPlannerSideBarLabelsViewModel);
        BindingDescription = description;
    }

    public VocabPlannerModeView(VocabPlannerModeViewModel viewModel)
    {
        // The handler is given the view model; ViewModel reads it back through DataContext.
        DataContextHandler = new DataContextHandler(this, viewModel);
        _viewPointerPressedHandler = OnViewPointerPressed;
        // Passing true registers for presses that child views have already marked handled, so
        // OnViewPointerPressed still runs when the press lands on an interactive child.
        AddHandler(PointerPressedEvent, _viewPointerPressedHandler, true);
    }

    #endregion


    #region Properties

    /// <summary>
    /// Casts DataContext, so it is null until a data context is set.
    /// </summary>
    public VocabPlannerModeViewModel? ViewModel => (VocabPlannerModeViewModel?)DataContext;

    /// <summary>
    /// The getter reads through to the view model, and the setter is driven by the binding. Each
    /// set disposes and removes any existing top bar view before building a new one, so at most one
    /// top bar view is ever a child. A null value just leaves the slot empty.
    /// </summary>
    public VocabPlannerTopBarViewModel? VocabPlannerTopBarViewModel
    {
        get => ViewModel?.VocabPlannerTopBarViewModel;
        set
        {
            if (_vocabPlannerTopBarView is not null)
            {
                Children.Remove(_vocabPlannerTopBarView);
                _vocabPlannerTopBarView.Dispose();
                _vocabPlannerTopBarView = null;
            }
            if (value is null)
            {
                return;
            }
            // The flow direction follows the user interface layout direction from
            // SnapLayoutHelper, so the view mirrors for right-to-left layouts.
            _vocabPlannerTopBarView = new VocabPlannerTopBarView(value);
            _vocabPlannerTopBarView.FlowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection.ToFlowDirection();
            Canvas.SetZIndex(_vocabPlannerTopBarView, ContentZIndex);
            Children.Add(_vocabPlannerTopBarView);
        }
    }

    public VocabPlannerOffObfuscatorViewModel? VocabPlannerOffObfuscatorViewModel
    {
        get => ViewModel?.VocabPlannerOffObfuscatorViewModel;
        set
        {
            if (_vocabPlannerOffObfuscatorView != null)
            {
                Children.Remove(_vocabPlannerOffObfuscatorView);
                _vocabPlannerOffObfuscatorView = null;
            }
            if (value is null)
            {
                return;
            }
            _vocabPlannerOffObfuscatorView = new VocabPlannerOffObfuscatorView(value);
            _vocabPlannerOffObfuscatorView.FlowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection.ToFlowDirection();
            Canvas.SetZIndex(_vocabPlannerOffObfuscatorView, ObfuscatorZIndex);
            Children.Add(_vocabPlannerOffObfuscatorView);
        }
    }

    /// <summary>
    /// Replaces the info overlay view, which sits at the highest z-index and is arranged over the
    /// full panel.
    /// </summary>
    public VocabPlannerInfoOverlayViewModel? VocabPlannerInfoOverlayViewModel
    {
        get => ViewModel?.VocabPlannerInfoOverlayViewModel;
        set
        {
            if (_vocabPlannerInfoOverlayView is not null)
            {
                Children.Remove(_vocabPlannerInfoOverlayView);
                _vocabPlannerInfoOverlayView = null;
            }
            if (value is null)
            {
                return;
            }
            _vocabPlannerInfoOverlayView = new VocabPlannerInfoOverlayView(value);
            _vocabPlannerInfoOverlayView.FlowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection.ToFlowDirection();
            Canvas.SetZIndex(_vocabPlannerInfoOverlayView, InfoOverlayZIndex);
            Children.Add(_vocabPlannerInfoOverlayView);
        }
    }

    /// <summary>
    /// Replaces the tip view, which sits just under the info overlay and is also arranged over the
    /// full panel.
    /// </summary>
    public VocabPlannerTipViewModel? VocabPlannerTipViewModel
    {
        get => ViewModel?.VocabPlannerTipViewModel;
        set
        {
            if (_vocabPlannerTipView is not null)
            {
                Children.Remove(_vocabPlannerTipView);
                _vocabPlannerTipView = null;
            }
            if (value is null)
            {
                return;
            }
            _vocabPlannerTipView = new VocabPlannerTipView(value);
            _vocabPlannerTipView.FlowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection.ToFlowDirection();
            Canvas.SetZIndex(_vocabPlannerTipView, TipZIndex);
            Children.Add(_vocabPlannerTipView);
        }
    }

    /// <summary>
    /// Replaces the side bar view. Unlike the other setters, it sets no flow direction on the new
    /// view.
    /// </summary>
    public VocabPlannerSideBarViewModel? VocabPlannerSideBarViewModel
    {
        get => ViewModel?.VocabPlannerSideBarViewModel;
        set
        {
            if (_vocabPlannerSideBarView is not null)
            {
                Children.Remove(_vocabPlannerSideBarView);
                _vocabPlannerSideBarView.Dispose();
                _vocabPlannerSideBarView = null;
            }
            if (value is null)
            {
                return;
            }
            _vocabPlannerSideBarView = new VocabPlannerSideBarView(value);
            Canvas.SetZIndex(_vocabPlannerSideBarView, SideBarZIndex);
            Children.Add(_vocabPlannerSideBarView);
        }
    }

    /// <summary>
    /// Replaces the bottom bar view. ArrangeOverride also reads this view's PredictionRect to place
    /// the prediction view.
    /// </summary>
    public VocabPlannerBottomBarViewModel? VocabPlannerBottomBarViewModel
    {
        get => ViewModel?.VocabPlannerBottomBarViewModel;
        set
        {
            if (_vocabPlannerBottomBarView is not null)
            {
                Children.Remove(_vocabPlannerBottomBarView);
                _vocabPlannerBottomBarView.Dispose();
                _vocabPlannerBottomBarView = null;
            }
            if (value is null)
            {
                return;
            }
            _vocabPlannerBottomBarView = new VocabPlannerBottomBarView(value);
            _vocabPlannerBottomBarView.FlowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection.ToFlowDirection();
            Canvas.SetZIndex(_vocabPlannerBottomBarView, ContentZIndex);
            Children.Add(_vocabPlannerBottomBarView);
        }
    }

    /// <summary>
    /// Replaces the prediction view. The view is measured with the full available size, but it is
    /// arranged above the editor bar using its own desired height.
    /// </summary>
    public VocabPlannerPredictionViewModel? VocabPlannerPredictionViewModel
    {
        get => ViewModel?.VocabPlannerPredictionViewModel;
        set
        {
            if (_vocabPlannerPredictionView is not null)
            {
                Children.Remove(_vocabPlannerPredictionView);
                _vocabPlannerPredictionView = null;
            }
            if (value is null)
            {
                return;
            }

            _vocabPlannerPredictionView = new VocabPlannerPredictionView(value);
            _vocabPlannerPredictionView.FlowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection.ToFlowDirection();
            Canvas.SetZIndex(_vocabPlannerPredictionView, ContentZIndex);

            // Alpha 243 of 255 gives a nearly opaque white background, so content underneath shows
            // through only faintly.
            _vocabPlannerPredictionView.Background = new SolidColorBrush(Color.FromArgb(243, 255, 255, 255));

            Children.Add(_vocabPlannerPredictionView);
        }
    }

    /// <summary>
    /// The labels view is closed differently from the others. A null value does not remove the view
    /// at once; it starts an asynchronous Dismiss, and the view stays a child until its dismiss
    /// callback removes and disposes it and clears the field.
    /// </summary>
    public VocabPlannerSideBarLabelsViewModel? VocabPlannerSideBarLabelsViewModel
    {
        get => ViewModel?.VocabPlannerSideBarLabelsViewModel;
        set
        {
            if (_vocabPlannerSideBarLabelsView is not null && value is null)
            {
                // FireAndForget lets the setter return without waiting; failures from the dismiss
                // are passed to the logger rather than thrown here.
                _vocabPlannerSideBarLabelsView.Dismiss().FireAndForget(_logger);
                return;
            }
            if (value is null)
            {
                return;
            }

            // When a new labels view model arrives while a view is still showing or dismissing,
            // the old view is torn down right away. Its dismiss callback is detached first,
            // because that callback acts on the field, which by then refers to the new view.
            if (_vocabPlannerSideBarLabelsView is not null)
            {
                _vocabPlannerSideBarLabelsView.RemoveDismissCallback();
                Children.Remove(_vocabPlannerSideBarLabelsView);
                _vocabPlannerSideBarLabelsView.Dispose();
                _vocabPlannerSideBarLabelsView = null;
            }

            // The callback reads _vocabPlannerSideBarLabelsView when it runs, not when it is
            // created, so it always acts on whatever view the field holds at that moment.
            _vocabPlannerSideBarLabelsView =
                new VocabPlannerSideBarLabelsView(
                    value,
                    () =>
                    {
                        Children.Remove(_vocabPlannerSideBarLabelsView);
                        _vocabPlannerSideBarLabelsView!.Dispose();
                        _vocabPlannerSideBarLabelsView = null;
                    });

            Canvas.SetZIndex(_vocabPlannerSideBarLabelsView, SideBarLabelsZIndex);
            Children.Add(_vocabPlannerSideBarLabelsView);
            // Forces a layout pass at once, so the new view has a DesiredSize before
            // ArrangeOverride uses it to place the view left of the side bar.
            _vocabPlannerSideBarLabelsView.UpdateLayout();
        }
    }

    #endregion


    #region Interface Implementations

    #region IDataContextHandlerOwner

    public DataContextHandler DataContextHandler { get; }

    /// <summary>
    /// Disposes the previous binding context before creating a new one, so only one context at a
    /// time writes into the properties. Creating the context over ViewModel with BindingDescription
    /// is what fires the setters that build the child views.
    /// </summary>
    public void HandleNewDataContext()
    {
        _bindingContext?.Dispose();
        _bindingContext = null;

        _bindingContext =
            new SimpleOneWayBindingContext<VocabPlannerModeView, VocabPlannerModeViewModel>(
                this,
                ViewModel!,
                BindingDescription,
                true);
    }

    #endregion

    #region IDisposable

    /// <summary>
    /// Removes the pointer handler first, then disposes the binding context so no further setter
    /// calls arrive. After that it disposes the top, bottom and side bar views, and finally the
    /// data context handler.
    /// </summary>
    public void Dispose()
    {
        RemoveHandler(PointerPressedEvent, _viewPointerPressedHandler);

        _bindingContext?.Dispose();
        _bindingContext = null;

        _vocabPlannerTopBarView?.Dispose();
        _vocabPlannerBottomBarView?.Dispose();
        _vocabPlannerSideBarView?.Dispose();

        DataContextHandler?.Dispose();
    }
    #endregion

    #endregion


    #region Methods


    /// <summary>
    /// Lets an owning view forward its own pointer presses, so presses outside this panel's bounds
    /// can still close the labels panel and predictions.
    /// </summary>
    public void OnOwnerViewPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        OnViewPointerPressed(sender, e);
    }

    protected override global::Windows.Foundation.Size MeasureOverride(global::Windows.Foundation.Size availableSize)
    {
        var snapLayout = ViewModel.SnapLayout;
        var topBarRectangle = snapLayout.TopBarRect.ToWRect().FullExtent();
        var editorBarRectangle = snapLayout.EditorRect.ToWRect().FullExtent();
        var rightEditorBarRectangle = snapLayout.RightEditorBarRect.ToWRect().FullExtent();

        if (_vocabPlannerTopBarView is not null && Children.Contains(_vocabPlannerTopBarView))
        {
            _vocabPlannerTopBarView.Measure(new global::Windows.Foundation.Size(topBarRectangle.Width, topBarRectangle.Height));
        }

        if (_vocabPlannerBottomBarView is not null && Children.Contains(_vocabPlannerBottomBarView))
        {
            _vocabPlannerBottomBarView.Measure(
                new global::Windows.Foundation.Size(editorBarRectangle.Width, editorBarRectangle.Height));
        }

        if (_vocabPlannerSideBarView is not null && Children.Contains(_vocabPlannerSideBarView))
        {
            _vocabPlannerSideBarView.Measure(new global::Windows.Foundation.Size(rightEditorBarRectangle.Width,
                rightEditorBarRectangle.Height));
        }

        if (_vocabPlannerSideBarLabelsView is not null && Children.Contains(_vocabPlannerSideBarLabelsView))
        {
            // The labels view may use the width left of the side bar. For example, an available
            // width of 1000 and a side bar width of 80 give it at most 920, at the side bar's
            // height.
            _vocabPlannerSideBarLabelsView.Measure(new global::Windows.Foundation.Size(availableSize.Width - rightEditorBarRectangle.Width,
                rightEditorBarRectangle.Height));
        }

        if (_vocabPlannerOffObfuscatorView is not null && Children.Contains(_vocabPlannerOffObfuscatorView))
        {
            _vocabPlannerOffObfuscatorView.Measure(
                new global::Windows.Foundation.Size(availableSize.Width, availableSize.Height - topBarRectangle.Height));
        }

        if (_vocabPlannerInfoOverlayView is not null && Children.Contains(_vocabPlannerInfoOverlayView))
        {
            _vocabPlannerInfoOverlayView.Measure(
                availableSize);
        }

        if (_vocabPlannerTipView is not null && Children.Contains(_vocabPlannerTipView))
        {
            _vocabPlannerTipView.Measure(availableSize);
        }

        if (_vocabPlannerPredictionView is not null && Children.Contains(_vocabPlannerPredictionView))
        {
            _vocabPlannerPredictionView.Measure(availableSize);
        }

        // The panel always claims the whole available size, whatever its children want.
        return availableSize;
    }


    /// <summary>
    /// Uses the same SnapLayout rectangles as MeasureOverride, so the bars land exactly where they
    /// were measured.
    /// </summary>
    protected override global::Windows.Foundation.Size ArrangeOverride(global::Windows.Foundation.Size finalSize)
    {
        var snapLayout = ViewModel.SnapLayout;
        var topBarRectangle = snapLayout.TopBarRect.ToWRect().FullExtent();
        var editorBarRectangle = snapLayout.EditorRect.ToWRect().FullExtent();
        var rightEditorBarRectangle = snapLayout.RightEditorBarRect.ToWRect().FullExtent();
        var fullRectangle = new global::Windows.Foundation.Rect(0, 0, finalSize.Width, finalSize.Height);

        if (_vocabPlannerTopBarView is not null && Children.Contains(_vocabPlannerTopBarView))
        {
            _vocabPlannerTopBarView.Arrange(topBarRectangle);
        }

        if (_vocabPlannerBottomBarView is not null && Children.Contains(_vocabPlannerBottomBarView))
        {
            _vocabPlannerBottomBarView.Arrange(editorBarRectangle);
        }

        if (_vocabPlannerSideBarView is not null && Children.Contains(_vocabPlannerSideBarView))
        {
            _vocabPlannerSideBarView.Arrange(rightEditorBarRectangle);
        }

        if (_vocabPlannerSideBarLabelsView is not null && Children.Contains(_vocabPlannerSideBarLabelsView))
        {
            // The labels view is right-aligned against the side bar's left edge and takes its own
            // desired width. With the side bar's left edge at 900 and a desired width of 200, it
            // spans x 700 to 900 at the side bar's top and height.
            _vocabPlannerSideBarLabelsView.Arrange(new global::Windows.Foundation.Rect(
                rightEditorBarRectangle.Left - _vocabPlannerSideBarLabelsView.DesiredSize.Width,
                rightEditorBarRectangle.Top,
                _vocabPlannerSideBarLabelsView.DesiredSize.Width,
                rightEditorBarRectangle.Height));
        }

        if (_vocabPlannerOffObfuscatorView is not null && Children.Contains(_vocabPlannerOffObfuscatorView))
        {
            _vocabPlannerOffObfuscatorView.Arrange(
                new global::Windows.Foundation.Rect(0, topBarRectangle.Bottom, finalSize.Width,
                    finalSize.Height - topBarRectangle.Height));
        }

        if (_vocabPlannerInfoOverlayView is not null && Children.Contains(_vocabPlannerInfoOverlayView))
        {
            _vocabPlannerInfoOverlayView.Arrange(fullRectangle);
        }

        if (_vocabPlannerTipView is not null && Children.Contains(_vocabPlannerTipView))
        {
            _vocabPlannerTipView.Arrange(fullRectangle);
        }

        if (_vocabPlannerPredictionView is not null && Children.Contains(_vocabPlannerPredictionView))
        {
            // The prediction view is aligned horizontally with the bottom bar's PredictionRect and
            // floats above the editor bar with a 15-unit gap. With an editor top of 700 and a
            // PredictionRect height of 40, its top is 700 - 40 - 15 = 645.
            _vocabPlannerPredictionView.Arrange(
                new global::Windows.Foundation.Rect(_vocabPlannerBottomBarView.PredictionRect.Left, editorBarRectangle.Top - _vocabPlannerBottomBarView.PredictionRect.Height - 15,
                    _vocabPlannerBottomBarView.PredictionRect.Width, _vocabPlannerPredictionView.DesiredSize.Height));
        }

        return finalSize;
    }

    /// <summary>
    /// Runs for every press in the panel and for presses forwarded through
    /// OnOwnerViewPointerPressed.
    /// </summary>
    void OnViewPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // The labels panel is hidden only when it is showing and the press lands on neither the
        // side bar nor the labels view, so presses inside either of them leave it open.
        if (VocabPlannerSideBarLabelsViewModel is not null && !_vocabPlannerSideBarView.HitTest(e) && !_vocabPlannerSideBarLabelsView.HitTest(e))
        {
            ViewModel.HideLabelsPanel();
        }
        // A press outside the prediction view clears the predictions by passing null to the view
        // model.
        if (_vocabPlannerPredictionView is not null && !_vocabPlannerPredictionView.HitTest(e))
        {
            ViewModel.UpdatePredictions(null);
        }
    }
    #endregion
}
