/*
 * Hosts up to three overlay views (page, message bar and tool bar) as children of a custom panel
 * and places them at rectangles taken from the view model's layout. A one-way binding, described
 * once for the whole class, pushes the view model's three overlay view models into matching
 * properties on this view. Each property setter swaps the matching child overlay: it removes and
 * disposes the old one, then builds a new one if the value is not null. Measure and arrange then
 * size and place whichever overlays are present. Disposal tears down the binding first, then the
 * overlays, then the data context handler.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.ScanGroupEditor;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Foundation;

namespace Snap.Windows.WinUI.Common.Views.ScanGroupEditor;

public class ScanGroupEditorPageSetView : Panel, IDisposable, IDataContextHandlerOwner
{
    /// <summary>
    /// Shared by every instance; the static constructor fills it with three view-to-view-model
    /// property pairs.
    /// </summary>
    private static readonly
        SimpleOneWayBindingDescription<ScanGroupEditorPageSetView, ScanGroupEditorPageSetViewModel>
        BindingDescription;

    private readonly ICompositionFactory _composition;

    /// <summary>
    /// Rebuilt on each new data context and disposed on Dispose; while it lives it drives the three
    /// overlay setters.
    /// </summary>
    private SimpleOneWayBindingContext<ScanGroupEditorPageSetView, ScanGroupEditorPageSetViewModel>? _bindingContext;

    private ScanGroupEditorBaseBarOverlayView? _messageBarOverlayView;

    private ScanGroupEditorPageOverlayView? _pageOverlayView;

    private ScanGroupEditorBaseBarOverlayView? _toolBarOverlayView;

    public ScanGroupEditorPageSetView(
        ScanGroupEditorPageSetViewModel viewModel,
        ICompositionFactory composition)
    {
        _composition = composition;
        DataContextHandler = new DataContextHandler(this, viewModel);
    }

    /// <summary>
    /// The cast throws if DataContext holds another type, so the members below that read ViewModel
    /// need DataContext set to a ScanGroupEditorPageSetViewModel.
    /// </summary>
    public ScanGroupEditorPageSetViewModel ViewModel =>
        (ScanGroupEditorPageSetViewModel)DataContext;

    /// <summary>
    /// The getter reads the view model, not the current child, while the setter rebuilds the child
    /// from the value it is given.
    /// </summary>
    public ScanGroupEditorPageOverlayViewModel? ScanGroupEditorPageOverlayViewModel
    {
        get => ViewModel.ScanGroupEditorPageOverlayViewModel;

        set
        {
            if (_pageOverlayView != null)
            {
                Children.Remove(_pageOverlayView);
                _pageOverlayView?.Dispose();
                _pageOverlayView = null;
            }

            if (value == null)
                return;

            // Each overlay gets the same composition factory this view was built with.
            _pageOverlayView = new ScanGroupEditorPageOverlayView(
                value, _composition);
            Children.Add(_pageOverlayView);
        }
    }

    public ScanGroupEditorMessageBarOverlayViewModel? ScanGroupEditorMessageBarOverlayViewModel
    {
        get => ViewModel.ScanGroupEditorMessageBarOverlayViewModel;

        set
        {
            if (_messageBarOverlayView != null)
            {
                Children.Remove(_messageBarOverlayView);
                _messageBarOverlayView?.Dispose();
                _messageBarOverlayView = null;
            }

            if (value == null)
                return;

            // The message bar and the tool bar share one overlay view class and differ only in the
            // view model passed in.
            _messageBarOverlayView = new ScanGroupEditorBaseBarOverlayView(
                value, _composition);
            Children.Add(_messageBarOverlayView);
        }
    }

    public ScanGroupEditorToolBarOverlayViewModel? ScanGroupEditorToolBarOverlayViewModel
    {
        get => ViewModel.ScanGroupEditorToolBarOverlayViewModel;

        set
        {
            if (_toolBarOverlayView != null)
            {
                Children.Remove(_toolBarOverlayView);
                _toolBarOverlayView?.Dispose();
                _toolBarOverlayView = null;
            }

            if (value == null)
                return;

            _toolBarOverlayView = new ScanGroupEditorBaseBarOverlayView(
                value, _composition);
            Children.Add(_toolBarOverlayView);
        }
    }

    public DataContextHandler DataContextHandler { get; }

    /// <summary>
    /// The old context is disposed before the new one is made, so a previous view model stops
    /// feeding these setters.
    /// </summary>
    public void HandleNewDataContext()
    {
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<
            ScanGroupEditorPageSetView, ScanGroupEditorPageSetViewModel>(
            this, ViewModel, BindingDescription, true);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Each present overlay is measured at the size of its layout rectangle, not at availableSize;
    /// the panel itself asks for all of availableSize. An overlay is measured only if its field is
    /// set and it is still in Children.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        ISnapLayout layout = ViewModel.SnapLayout;
        global::Windows.Foundation.Rect messageBarRect = layout.MessageBarRect.ToWRect().FullExtent();
        global::Windows.Foundation.Rect toolBarRect = layout.ToolBarRect.ToWRect().FullExtent();
        global::Windows.Foundation.Rect pageRect = layout.PagesViewRect.ToWRect().FullExtent();

        if (_messageBarOverlayView != null && Children.Contains(_messageBarOverlayView))
        {
            _messageBarOverlayView.Measure(
                new Size(messageBarRect.Width, messageBarRect.Height));
        }

        if (_toolBarOverlayView != null && Children.Contains(_toolBarOverlayView))
        {
            _toolBarOverlayView.Measure(
                new Size(toolBarRect.Width, toolBarRect.Height));
        }

        if (_pageOverlayView != null && Children.Contains(_pageOverlayView))
        {
            _pageOverlayView.Measure(
                new Size(pageRect.Width, pageRect.Height));
        }

        return availableSize;
    }

    /// <summary>
    /// Layout rectangles are in coordinates whose origin lies above this panel, so each child's top
    /// is moved up by the top bar's bottom edge. For example, with the top bar ending at 48 and the
    /// page rectangle starting at 120, the page overlay is placed at y 72; left, width and height
    /// pass through unchanged.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
        ISnapLayout layout = ViewModel.SnapLayout;
        global::Windows.Foundation.Rect topBarRect = layout.TopBarRect.ToWRect().FullExtent();
        global::Windows.Foundation.Rect messageBarRect = layout.MessageBarRect.ToWRect().FullExtent();
        global::Windows.Foundation.Rect toolBarRect = layout.ToolBarRect.ToWRect().FullExtent();
        global::Windows.Foundation.Rect pageRect = layout.PagesViewRect.ToWRect().FullExtent();

        if (_messageBarOverlayView != null && Children.Contains(_messageBarOverlayView))
        {
            _messageBarOverlayView.Arrange(
                new global::Windows.Foundation.Rect(
                    messageBarRect.Left,
                    messageBarRect.Top - topBarRect.Bottom,
                    messageBarRect.Width,
                    messageBarRect.Height));
        }

        if (_toolBarOverlayView != null && Children.Contains(_toolBarOverlayView))
        {
            _toolBarOverlayView.Arrange(
                new global::Windows.Foundation.Rect(
                    toolBarRect.Left,
                    toolBarRect.Top - topBarRect.Bottom,
                    toolBarRect.Width,
                    toolBarRect.Height));
        }

        if (_pageOverlayView != null && Children.Contains(_pageOverlayView))
        {
            _pageOverlayView.Arrange(
                new global::Windows.Foundation.Rect(
                    pageRect.Left,
                    pageRect.Top - topBarRect.Bottom,
                    pageRect.Width,
                    pageRect.Height));
        }

        return finalSize;
    }

    /// <summary>
    /// Returns at once when disposing is false, so only Dispose() releases anything here.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!disposing)
            return;

        // Disposing the binding first keeps it from creating new overlays while the ones below are
        // being cleared.
        _bindingContext?.Dispose();
        _bindingContext = null;

        // With the binding gone nothing rebuilds them; each setter removes and disposes its overlay.
        ScanGroupEditorPageOverlayViewModel = null;
        ScanGroupEditorMessageBarOverlayViewModel = null;
        ScanGroupEditorToolBarOverlayViewModel = null;

        // Runs last, after the binding and overlays are gone.
        DataContextHandler?.Dispose();
    }

    /// <summary>
    /// Each Add pairs a view property as target with the view-model property that feeds it; the
    /// three pairs cover the page, message bar and tool bar overlays.
    /// </summary>
    static ScanGroupEditorPageSetView()
    {
        SimpleOneWayBindingDescription<ScanGroupEditorPageSetView,
            ScanGroupEditorPageSetViewModel> bindingDescription = new();
        bindingDescription.Add(
            v => v.ScanGroupEditorPageOverlayViewModel,
            vm => vm.ScanGroupEditorPageOverlayViewModel);
        bindingDescription.Add(
            v => v.ScanGroupEditorMessageBarOverlayViewModel,
            vm => vm.ScanGroupEditorMessageBarOverlayViewModel);
        bindingDescription.Add(
            v => v.ScanGroupEditorToolBarOverlayViewModel,
            vm => vm.ScanGroupEditorToolBarOverlayViewModel);
        BindingDescription = bindingDescription;
    }
}
