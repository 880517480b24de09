/*
 * Runs a button editor panel made of a category list and a frame. A selection in the list is
 * written to the view model's SelectedCategory. The frame hosts the editor page for the view
 * model's EditorViewModel. HandleNewDataContext builds a one-way binding that pushes that value
 * into this view's EditorViewModel setter. The setter disposes the previous page and navigates the
 * frame to the view type found for the new value.
 */
using System;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button;

public sealed partial class ButtonEditorPanelView : UserControl, IDisposable, IDataContextHandlerOwner
{
    /// <summary>
    /// One mapping, shared by every binding context: the view model's EditorViewModel is copied
    /// onto this view's EditorViewModel.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ButtonEditorPanelView, ButtonEditorPanelViewModel>
        ViewModelBindingDescription = new()
        {
            {
                v => v.EditorViewModel,
                vm => vm.EditorViewModel
            },
        };

    /// <summary>
    /// Set only when the page the frame navigated to implements IDisposable; any other page is
    /// shown but never disposed here.
    /// </summary>
    private IDisposable _activeCategoryView;
    private SimpleOneWayBindingContext<ButtonEditorPanelView, ButtonEditorPanelViewModel> _viewModelBindingContext;

    public ButtonEditorPanelView(
        ButtonEditorPanelViewModel viewModel)
    {
        InitializeComponent();
        ButtonEditorCategoryListView.SelectionChanged += OnButtonEditorCategorySelectionChanged;
        DataContextHandler = new DataContextHandler(this, viewModel);
    }

    public ButtonEditorPanelViewModel ViewModel => (ButtonEditorPanelViewModel)DataContext;

    public IEditorViewModel EditorViewModel
    {
        // Reads through the view model, so it may differ from the last value set if navigation
        // failed.
        get => ViewModel.EditorViewModel;
        set
        {
            // The old page is removed from the frame and back stack before it is disposed.
            if (_activeCategoryView is not null)
            {
                ButtonEditorContainerFrame.BackStack.Clear();
                ButtonEditorContainerFrame.Content = null;
                _activeCategoryView.Dispose();
                _activeCategoryView = null;
            }

            if (value is not null)
            {
                var viewType = PanelLoadingViewHelper.GetViewTypeFromViewModel(value);
                // If no view type is found or Navigate returns false, the frame stays empty and
                // _activeCategoryView stays null.
                if (viewType is not null
                    && ButtonEditorContainerFrame.Navigate(viewType, value, new SuppressNavigationTransitionInfo()))
                {
                    _activeCategoryView = ButtonEditorContainerFrame.Content as IDisposable;
                }
            }
        }
    }

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
        // The earlier binding is disposed first, so only one context pushes values into this view.
        _viewModelBindingContext?.Dispose();
        _viewModelBindingContext = null;
        _viewModelBindingContext =
            new SimpleOneWayBindingContext<ButtonEditorPanelView, ButtonEditorPanelViewModel>(
                this,
                ViewModel,
                ViewModelBindingDescription,
                updateImmediately: true);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            ButtonEditorCategoryListView.SelectionChanged -= OnButtonEditorCategorySelectionChanged;
            _viewModelBindingContext?.Dispose();
            _viewModelBindingContext = null;
            ButtonEditorContainerFrame.Content = null;
            _activeCategoryView?.Dispose();
            _activeCategoryView = null;
            DataContextHandler?.Dispose();
        }
    }

    private void OnButtonEditorCategorySelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A null selection or any other item type is ignored, so SelectedCategory keeps its
        // previous value.
        if (ButtonEditorCategoryListView.SelectedItem is EnumItem<ButtonEditorCategory> enumItem)
        {
            ViewModel.SelectedCategory = enumItem;
        }
    }

}
