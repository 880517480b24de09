/*
 * Shows a wizard's pages in a WinUI Frame and keeps the Frame's back and forward stacks in step
 * with a WizardNavigationStackViewModel. When a new data context arrives, the Frame navigates to
 * every page up to the current index. A one-way binding then feeds each later CurrentPage change
 * into the setter, which picks a fresh navigation, a forward move or a back move from the item's
 * navigation type. The _isInitialLoad flag makes the setter ignore any value the binding sets
 * while it is being created, because the stack was just rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed class WizardNavigationStackView : Frame, IDisposable, IDataContextHandlerOwner
{
    private static readonly SimpleOneWayBindingDescription<WizardNavigationStackView, WizardNavigationStackViewModel>
        BindingDescription;
    private SimpleOneWayBindingContext<WizardNavigationStackView, WizardNavigationStackViewModel>? _bindingContext;

    private WizardNavigationItem _currentPage;
    private bool _isInitialLoad;

    static WizardNavigationStackView()
    {
        SimpleOneWayBindingDescription<WizardNavigationStackView, WizardNavigationStackViewModel> bindingDescription =
            new();
        // Copies the view model's CurrentPage into this view's CurrentPage setter whenever it
        // changes.
        bindingDescription.Add(viewModel => viewModel.CurrentPage, viewModel => viewModel.CurrentPage);
        BindingDescription = bindingDescription;
    }

    public WizardNavigationStackView() => DataContextHandler = new DataContextHandler(this);

    public WizardNavigationStackViewModel ViewModel
    {
        get => (WizardNavigationStackViewModel)DataContextHandler.DataContext;
        set => DataContextHandler.DataContext = value;
    }

    public WizardNavigationItem CurrentPage
    {
        get => _currentPage;
        set
        {
            if (_isInitialLoad)
                return;

            if (value.ViewModel is null)
                return;

            // A new navigation drops all history, so the new page becomes the only entry.
            if (value.NavigationType == WizardNavigationType.New)
            {
                BackStack.Clear();
                ForwardStack.Clear();
            }

            Type viewType = PanelLoadingViewHelper.GetViewTypeFromViewModelType(value.ViewModel.ActualViewModelType);

            // A forward move opens a new Frame entry when the view model reports it cannot
            // navigate forward; otherwise it reuses an entry from the forward stack.
            if (value.NavigationType == WizardNavigationType.New
                || (value.NavigationType == WizardNavigationType.Forward && !ViewModel.CanNavigateForward))
                Navigate(viewType, value.ViewModel, new SuppressNavigationTransitionInfo());
            else if (value.NavigationType == WizardNavigationType.Forward)
                PushTo(viewType);
            else if (value.NavigationType == WizardNavigationType.Back && CanGoBack)
                PopTo(viewType);

            // This is stored even for a back move when CanGoBack is false and no navigation
            // happened.
            _currentPage = value;
        }
    }

    #region IDataContextHandlerOwner Implementation

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
        LoadStack();

        _isInitialLoad = true;
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<WizardNavigationStackView, WizardNavigationStackViewModel>(
            this, ViewModel, BindingDescription, true);
        _isInitialLoad = false;
    }

    #endregion

    #region IDisposable Implementation

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (!disposing)
            return;

        _bindingContext?.Dispose();
        _bindingContext = null;
        DataContextHandler?.UnconventionalDispose();
    }

    #endregion

    #region Private Methods

    private void LoadStack()
    {
        // The bound is inclusive, so CurrentIndex 2 navigates to three pages, leaving the first
        // two on the back stack.
        for (var i = 0; i <= ViewModel.CurrentIndex; i++)
        {
            WizardPageViewModelBase pageViewModel = ViewModel.Stack[i];
            Type viewType =
                PanelLoadingViewHelper.GetViewTypeFromViewModelType(pageViewModel.ActualViewModelType);
            Navigate(viewType, pageViewModel, new SuppressNavigationTransitionInfo());
        }
    }

    private void PopTo(Type viewType)
    {
        // Removes back entries from the top until one of the target page type is reached. If none
        // match, every entry is removed, CanGoBack becomes false and GoBack is skipped.
        for (int i = BackStack.Count - 1; i >= 0; i--)
        {
            if (BackStack[i].SourcePageType == viewType)
                break;

            BackStack.RemoveAt(i);
        }

        if (CanGoBack)
            GoBack();
    }

    private void PushTo(Type viewType)
    {
        // Mirrors PopTo on the forward stack. A matching entry stays on top so that GoForward
        // lands on it.
        for (int i = ForwardStack.Count - 1; i >= 0; i--)
        {
            if (ForwardStack[i].SourcePageType == viewType)
                break;

            ForwardStack.RemoveAt(i);
        }

        if (CanGoForward)
            GoForward();
    }

    #endregion
}
