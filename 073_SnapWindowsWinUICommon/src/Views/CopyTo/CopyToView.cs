/*
 * Panel that hosts a copy-to top bar and message bar, each built from a sub-view-model of
 * CopyToViewModel. A one-way binding copies both sub-view-models into the TopBarViewModel and
 * MessageBarViewModel setters. Each setter disposes the old child view and adds a new one, or
 * leaves the slot empty on null. Layout ignores the size the parent offers: both passes place
 * children in rectangles taken from the view model's SnapLayout. HandleNewDataContext has to run
 * with a CopyToViewModel as data context before the bindings feed the children.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.CopyTo;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Content;

namespace Snap.Windows.WinUI.Common.Views.CopyTo;

public class CopyToView : Microsoft.UI.Xaml.Controls.Panel, IDisposable, IDataContextHandlerOwner
{
    /// <summary>
    /// Both children share this z-index, so their relative stacking follows the order in Children.
    /// </summary>
    private const int ContentZIndex = 0;

    private static readonly SimpleOneWayBindingDescription<CopyToView, CopyToViewModel> BindingDescription;

    private readonly ICompositionFactory _composition;

    private SimpleOneWayBindingContext<CopyToView, CopyToViewModel> _bindingContext;

    private PageView _messageBarView;
    private CopyToTopBarView _topBarView;

    public CopyToView(CopyToViewModel viewModel, ICompositionFactory composition)
    {
        _composition = composition;
        DataContextHandler = new DataContextHandler(this, viewModel);
    }

    public CopyToViewModel ViewModel
    {
        get => (CopyToViewModel)DataContext;
    }

    /// <summary>
    /// The getter reads the view model, while the setter only rebuilds the child view from the
    /// value it receives.
    /// </summary>
    public CopyToTopBarViewModel TopBarViewModel
    {
        get => ViewModel?.TopBarViewModel;
        set
        {
            // The old view leaves Children and is disposed before the new one is built, so at most
            // one top bar is ever hosted.
            if (_topBarView != null)
            {
                Children.Remove(_topBarView);
                _topBarView.Dispose();
                _topBarView = null;
            }

            if (value == null)
                return;

            _topBarView = new CopyToTopBarView(value);
            global::Microsoft.UI.Xaml.Controls.Canvas.SetZIndex(_topBarView, ContentZIndex);
            Children.Add(_topBarView);
        }
    }

    public CopyToMessageBarViewModel MessageBarViewModel
    {
        get => ViewModel?.MessageBarViewModel;
        set
        {
            if (_messageBarView != null)
            {
                Children.Remove(_messageBarView);
                _messageBarView.Dispose();
                _messageBarView = null;
            }

            if (value == null)
                return;

            // The message bar is drawn by a general PageView; both null arguments are passed
            // through as given.
            _messageBarView = new PageView(value, _composition, null, null);
            global::Microsoft.UI.Xaml.Controls.Canvas.SetZIndex(_messageBarView, ContentZIndex);
            Children.Add(_messageBarView);
        }
    }

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
        // Disposes the previous binding first so a replaced data context stops updating this
        // panel.
        _bindingContext?.Dispose();
        _bindingContext = null;

        _bindingContext = new SimpleOneWayBindingContext<CopyToView, CopyToViewModel>(this, ViewModel, BindingDescription, true);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected override global::Windows.Foundation.Size MeasureOverride(global::Windows.Foundation.Size availableSize)
    {
        // The cast in ViewModel requires the data context to be a CopyToViewModel here. Each child
        // is measured against its layout rectangle, and the whole offered size is claimed.
        var layout = ViewModel.SnapLayout;

        var commandBarRect = layout.TopBarRect.ToWRect().FullExtent();
        var textAreaRect = layout.MessageBarRect.ToWRect().FullExtent();

        if (_topBarView != null && Children.Contains(_topBarView))
            _topBarView.Measure(new global::Windows.Foundation.Size(commandBarRect.Width, commandBarRect.Height));

        if (_messageBarView != null && Children.Contains(_messageBarView))
            _messageBarView.Measure(new global::Windows.Foundation.Size(textAreaRect.Width, textAreaRect.Height));

        return availableSize;
    }

    protected override global::Windows.Foundation.Size ArrangeOverride(global::Windows.Foundation.Size finalSize)
    {
        var layout = ViewModel.SnapLayout;

        var commandBarRect = layout.TopBarRect.ToWRect().FullExtent();
        var textAreaRect = layout.MessageBarRect.ToWRect().FullExtent();

        // The Children check skips a view that is referenced but has been removed from the panel.
        if (_topBarView != null && Children.Contains(_topBarView))
            _topBarView.Arrange(commandBarRect);

        if (_messageBarView != null && Children.Contains(_messageBarView))
            _messageBarView.Arrange(textAreaRect);

        return finalSize;
    }

    /// <summary>
    /// Disposes the binding before the children, so no later binding update rebuilds a child during
    /// teardown.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!disposing)
            return;

        _bindingContext?.Dispose();
        _bindingContext = null;

        _topBarView?.Dispose();
        _topBarView = null;

        _messageBarView?.Dispose();
        _messageBarView = null;

        DataContextHandler?.Dispose();
    }

    static CopyToView()
    {
        var bd = new SimpleOneWayBindingDescription<CopyToView, CopyToViewModel>();

        bd.Add(v => v.TopBarViewModel, vm => vm.TopBarViewModel);
        bd.Add(v => v.MessageBarViewModel, vm => vm.MessageBarViewModel);

        BindingDescription = bd;
    }
}
