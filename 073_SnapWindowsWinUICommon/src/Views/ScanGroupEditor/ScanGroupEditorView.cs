/*
 * A WinUI panel hosts the scan group editor's child views (page set, top bar, properties, tools
 * and tools label) and places each one in a rectangle read from the view model's SnapLayout. A
 * one-way binding context is rebuilt in HandleNewDataContext and assigns the view model's
 * sub-view-models to the matching properties of this view. Most setters then dispose and remove
 * the old child view and add a new one for a non-null value. MeasureOverride and ArrangeOverride
 * read the same layout rectangles, so each child is sized and placed in matching bounds, and the
 * tools label is placed just left of the tools bar. A pointer-release handler hides the tools
 * label when a release lands outside the tools view.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.ScanGroupEditor;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;


namespace Snap.Windows.WinUI.Common.Views.ScanGroupEditor;

public sealed class ScanGroupEditorView : Panel, IDisposable, IDataContextHandlerOwner
{
    /// <summary>
    /// These Canvas z-indexes stack the tools view above the tools label, and the tools label above
    /// the content views.
    /// </summary>
    private const int ContentZIndex = 0;
    private const int ToolsLabelZIndex = 1;
    private const int ToolsZIndex = 2;

    /// <summary>
    /// Pairs each property of this view with the view model property that feeds it, and
    /// HandleNewDataContext hands these pairs to the binding context.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ScanGroupEditorView, ScanGroupEditorViewModel> BindingDescription = new()
    {
        { v => v.ScanGroupEditorPageSetViewModel, vm => vm.ScanGroupEditorPageSetViewModel },
        { v => v.PropertiesViewModel, vm => vm.PropertiesViewModel },
        { v => v.ToolsViewModel, vm => vm.ToolsViewModel },
        { v => v.ToolsLabelViewModel, vm => vm.ToolsLabelViewModel },
        { v => v.TopBarViewModel, vm => vm.TopBarViewModel }
    };

    private readonly ICompositionFactory _composition;
    /// <summary>
    /// Resolved from the core IoC provider when the view is created, and used only to report the
    /// result of the fire-and-forget label dismissal.
    /// </summary>
    private readonly ILogger _logger = Snap.Core.Ioc.CoreIoc.Provider.Resolve<ILogger<ScanGroupEditorView>>();
    private SimpleOneWayBindingContext<ScanGroupEditorView, ScanGroupEditorViewModel> _bindingContext;
    private ScanGroupEditorPropertiesView _propertiesView;
    private ScanGroupEditorPageSetView _scanGroupEditorPageSetView;
    private ScanGroupEditorToolsLabelView _toolsLabelView;
    private ScanGroupEditorToolsView _toolsView;
    private ScanGroupEditorTopBarView _topBarView;

    public ScanGroupEditorView(ScanGroupEditorViewModel viewModel, ICompositionFactory composition)
    {
        _composition = composition;
        // ViewModel below reads DataContext rather than this constructor argument.
        DataContextHandler = new DataContextHandler(this, viewModel);

        // Passing true subscribes to released events even when a child has already handled them,
        // so clicks on child controls can still close the tools label.
        AddHandler(PointerReleasedEvent, new PointerEventHandler(OnPointerReleased), true);
    }

    public ScanGroupEditorViewModel ViewModel => (ScanGroupEditorViewModel)DataContext;

    public ScanGroupEditorPageSetViewModel ScanGroupEditorPageSetViewModel
    {
        get => ViewModel?.ScanGroupEditorPageSetViewModel;
        set
        {
            // The old view is taken out of Children and disposed before any replacement, so at
            // most one page set view exists at a time.
            if (_scanGroupEditorPageSetView != null)
            {
                Children.Remove(_scanGroupEditorPageSetView);
                _scanGroupEditorPageSetView.Dispose();
                _scanGroupEditorPageSetView = null;
            }

            if (value == null)
            {
                return;
            }

            _scanGroupEditorPageSetView = new ScanGroupEditorPageSetView(value, _composition);

            Canvas.SetZIndex(_scanGroupEditorPageSetView, ContentZIndex);

            Children.Add(_scanGroupEditorPageSetView);
        }
    }

    public ScanGroupEditorTopBarViewModel TopBarViewModel
    {
        get => ViewModel?.TopBarViewModel;
        set
        {
            if (_topBarView != null)
            {
                Children.Remove(_topBarView);
                _topBarView.Dispose();
                _topBarView = null;
            }

            if (value == null)
            {
                return;
            }

            _topBarView = new ScanGroupEditorTopBarView(value);
            // Mirrors the bar for right-to-left user interface layouts, and the properties and
            // tools views below do the same.
            _topBarView.FlowDirection = FrameworkElementExtensions.ToFlowDirection(SnapLayoutHelper.UserInterfaceLayoutDirection);
            Canvas.SetZIndex(_topBarView, ContentZIndex);
            Children.Add(_topBarView);
        }
    }

    public ScanGroupEditorPropertiesViewModel PropertiesViewModel
    {
        get => ViewModel?.PropertiesViewModel;
        set
        {
            if (_propertiesView != null)
            {
                Children.Remove(_propertiesView);
                _propertiesView.Dispose();
                _propertiesView = null;
            }

            if (value == null)
            {
                return;
            }

            _propertiesView = new ScanGroupEditorPropertiesView(value);
            _propertiesView.FlowDirection = FrameworkElementExtensions.ToFlowDirection(SnapLayoutHelper.UserInterfaceLayoutDirection);
            Canvas.SetZIndex(_propertiesView, ContentZIndex);
            Children.Add(_propertiesView);
        }
    }

    public ScanGroupEditorToolsViewModel ToolsViewModel
    {
        get => ViewModel?.ToolsViewModel;
        set
        {
            if (_toolsView != null)
            {
                Children.Remove(_toolsView);
                _toolsView.Dispose();
                _toolsView = null;
            }

            if (value == null)
            {
                return;
            }

            _toolsView = new ScanGroupEditorToolsView(value);
            _toolsView.FlowDirection = FrameworkElementExtensions.ToFlowDirection(SnapLayoutHelper.UserInterfaceLayoutDirection);
            Canvas.SetZIndex(_toolsView, ToolsZIndex);
            Children.Add(_toolsView);
        }
    }

    public ScanGroupEditorToolsLabelViewModel ToolsLabelViewModel
    {
        get => ViewModel?.ToolsLabelViewModel;
        set
        {
            // A null value while a label is shown starts an asynchronous dismiss and does not
            // remove the label here. Besides replacement, the only path that removes it is the
            // callback passed to its constructor.
            if (_toolsLabelView != null && value == null)
            {
                _toolsLabelView.Dismiss().FireAndForget(_logger);
                return;
            }

            if (value == null)
            {
                return;
            }

            // A label is created only when a tools view exists, and otherwise the new value is
            // ignored.
            if (_toolsView == null)
            {
                return;
            }

            if (_toolsLabelView != null)
            {
                // The old label's dismiss callback is detached first, because that callback works
                // on the _toolsLabelView field and would otherwise remove and null the new label
                // if it fired later.
                _toolsLabelView.RemoveDismissCallback();
                Children.Remove(_toolsLabelView);
                _toolsLabelView.Dispose();
                _toolsLabelView = null;
            }

            _toolsLabelView = new ScanGroupEditorToolsLabelView(value, () =>
            {
                Children.Remove(_toolsLabelView);
                _toolsLabelView.Dispose();
                _toolsLabelView = null;
            });

            Canvas.SetZIndex(_toolsLabelView, ToolsLabelZIndex);
            Children.Add(_toolsLabelView);
            // Forces a layout pass on the new label so its DesiredSize is known when
            // ArrangeOverride places it by its width.
            _toolsLabelView.UpdateLayout();
        }
    }

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
        // The previous binding context is disposed before a new one is made, so bindings to the
        // old view model don't stay active alongside the new ones.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<ScanGroupEditorView, ScanGroupEditorViewModel>(this, ViewModel, BindingDescription, true);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected override global::Windows.Foundation.Size MeasureOverride(global::Windows.Foundation.Size availableSize)
    {
        // This requires the data context to be set, because the null-forgiving operator does not
        // guard against a null view model.
        ISnapLayout snapLayout = ViewModel!.SnapLayout;

        var topBarRect = snapLayout.TopBarRect.ToWRect().FullExtent();
        var editorRect = snapLayout.EditorRect.ToWRect().FullExtent();
        var rightEditorBarRect = snapLayout.RightEditorBarRect.ToWRect().FullExtent();
        var pageSetRect = snapLayout.PageSetRect.ToWRect().FullExtent();

        // Each child is measured only if it exists and is still in Children, because the setters
        // can leave a field null.
        if (_topBarView != null && Children.Contains(_topBarView))
        {
            _topBarView.Measure(new(topBarRect.Width, topBarRect.Height));
        }

        if (_scanGroupEditorPageSetView != null && Children.Contains(_scanGroupEditorPageSetView))
        {
            _scanGroupEditorPageSetView.Measure(new(pageSetRect.Width, pageSetRect.Height));
        }

        if (_propertiesView != null && Children.Contains(_propertiesView))
        {
            _propertiesView.Measure(new(editorRect.Width, editorRect.Height));
        }

        if (_toolsView != null && Children.Contains(_toolsView))
        {
            _toolsView.Measure(new(rightEditorBarRect.Width, rightEditorBarRect.Height));
        }

        if (_toolsLabelView != null && Children.Contains(_toolsLabelView))
        {
            // The label may be as wide as the space left of the tools bar. For example, an
            // available width of 1200 and a bar width of 80 give a width of 1120 at the bar's
            // height.
            _toolsLabelView.Measure(new(availableSize.Width - rightEditorBarRect.Width, rightEditorBarRect.Height));
        }

        // The panel always claims all the space it is offered.
        return availableSize;
    }

    protected override global::Windows.Foundation.Size ArrangeOverride(global::Windows.Foundation.Size finalSize)
    {
        ISnapLayout snapLayout = ViewModel!.SnapLayout;

        var topBarRect = snapLayout.TopBarRect.ToWRect().FullExtent();
        var editorRect = snapLayout.EditorRect.ToWRect().FullExtent();
        var rightEditorBarRect = snapLayout.RightEditorBarRect.ToWRect().FullExtent();
        var pageViewRect = snapLayout.PageSetRect.ToWRect().FullExtent();

        if (_topBarView != null && Children.Contains(_topBarView))
        {
            _topBarView.Arrange(topBarRect);
        }

        if (_scanGroupEditorPageSetView != null && Children.Contains(_scanGroupEditorPageSetView))
        {
            _scanGroupEditorPageSetView.Arrange(pageViewRect);
        }

        if (_propertiesView != null && Children.Contains(_propertiesView))
        {
            _propertiesView.Arrange(editorRect);
        }

        if (_toolsView != null && Children.Contains(_toolsView))
        {
            _toolsView.Arrange(rightEditorBarRect);
        }

        if (_toolsLabelView != null && Children.Contains(_toolsLabelView))
        {
            // Sets the label's right edge against the bar's left edge. For example, a bar Left of
            // 1120 and a desired width of 200 put the label from 920 to 1120, with the bar's top
            // and height.
            _toolsLabelView.Arrange(new(rightEditorBarRect.Left - _toolsLabelView.DesiredSize.Width, rightEditorBarRect.Top, _toolsLabelView.DesiredSize.Width, rightEditorBarRect.Height));
        }

        return finalSize;
    }

    private void OnPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // The label is hidden through the view model, not removed here. The hide runs only when a
        // label view model is present and the release did not hit the tools view.
        if (ToolsLabelViewModel != null && _toolsView.HitTest(e) == false)
        {
            ViewModel.HideToolsLabelPanel();
        }
    }

    private void Dispose(bool disposing)
    {
        // A call with false does nothing, because managed children must not be touched from that
        // path.
        if (!disposing)
        {
            return;
        }

        _bindingContext?.Dispose();
        _bindingContext = null;

        _scanGroupEditorPageSetView?.Dispose();
        _scanGroupEditorPageSetView = null;

        _toolsView?.Dispose();
        _toolsView = null;

        _propertiesView?.Dispose();
        _propertiesView = null;

        _topBarView?.Dispose();
        _topBarView = null;

        // The data-context handler is disposed last, after the binding context and the child views
        // are released.
        DataContextHandler?.Dispose();
    }
}
