/*
 * Hosts an editor whose content and symbol sub-editor views are built from view-model properties
 * and placed in ContentEditorContainer. When the data context changes, HandleNewDataContext
 * rebuilds a one-way binding that feeds those view-model properties into this view's setters. Each
 * setter swaps in a fresh sub-editor view. A list selection handler asks the view model to show a
 * chosen sub-editor. Dispose releases the binding, the child views and the data context handler.
 */
#nullable enable

using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Button.Content;
using Snap.Windows.WinUI.Common.Views.Editor.Common.Command;
using Windows.Foundation;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button.Content;

public sealed partial class InflectorButtonEditorView : IDisposable, IDataContextHandlerOwner
{
    /// <summary>
    /// Pairs each view property with the view-model property it mirrors; the binding context built
    /// in HandleNewDataContext uses these pairs to drive the setters below.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<InflectorButtonEditorView, InflectorButtonEditorViewModel> ViewModelBindingDescription = new()
    {
        {
            v => v.ButtonContentSubEditorViewModel,
            vm => vm.ButtonContentSubEditorViewModel
        },
        {
            v => v.ButtonSymbolSubEditorViewModel,
            vm => vm.ButtonSymbolSubEditorViewModel
        }
    };

    /// <summary>
    /// Sub-editor views owned by this view; each is disposed when replaced or when this view is
    /// disposed.
    /// </summary>
    private ButtonContentSubEditorView? _buttonContentSubEditorView;
    private ButtonSymbolSubEditorView? _buttonSymbolSubEditorView;
    private SimpleOneWayBindingContext<InflectorButtonEditorView, InflectorButtonEditorViewModel>? _viewModelBinding;

    public InflectorButtonEditorView(InflectorButtonEditorViewModel viewModel)
    {
        InitializeComponent();
        DataContextHandler = new(this, viewModel);
    }

    public InflectorButtonEditorViewModel ViewModel => (InflectorButtonEditorViewModel)DataContext;

    /// <summary>
    /// The setter removes the current view from ContentEditorContainer and disposes it before
    /// building one from value; a null value leaves no content sub-editor shown.
    /// </summary>
    public ButtonContentSubEditorViewModel? ButtonContentSubEditorViewModel
    {
        get => _buttonContentSubEditorView?.ViewModel;
        set
        {
            if (_buttonContentSubEditorView != null)
            {
                ContentEditorContainer.Children.Remove(_buttonContentSubEditorView);
                _buttonContentSubEditorView?.Dispose();
                _buttonContentSubEditorView = null;
            }

            if (value == null)
            {
                return;
            }

            _buttonContentSubEditorView = new(value);
            ContentEditorContainer.Children.Add(_buttonContentSubEditorView);
        }
    }

    /// <summary>
    /// Same replace-and-dispose steps as the content sub-editor, sharing ContentEditorContainer, so
    /// both views can sit in it at once.
    /// </summary>
    public ButtonSymbolSubEditorViewModel? ButtonSymbolSubEditorViewModel
    {
        get => _buttonSymbolSubEditorView?.ViewModel;
        set
        {
            if (_buttonSymbolSubEditorView != null)
            {
                ContentEditorContainer.Children.Remove(_buttonSymbolSubEditorView);
                _buttonSymbolSubEditorView?.Dispose();
                _buttonSymbolSubEditorView = null;
            }

            if (value == null)
            {
                return;
            }

            _buttonSymbolSubEditorView = new(value);
            ContentEditorContainer.Children.Add(_buttonSymbolSubEditorView);
        }
    }

    public DataContextHandler DataContextHandler { get; }

    /// <summary>
    /// The old binding is dropped first so it stops feeding values from the previous view model; a
    /// null ViewModel leaves the view unbound.
    /// </summary>
    public void HandleNewDataContext()
    {
        _viewModelBinding?.Dispose();
        _viewModelBinding = null;

        if (ViewModel == null)
        {
            return;
        }

        _viewModelBinding = new(this, ViewModel, ViewModelBindingDescription, true);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the disposing path releases anything; the binding goes before the sub-views it feeds.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        _viewModelBinding?.Dispose();
        _viewModelBinding = null;

        _buttonContentSubEditorView?.Dispose();
        _buttonContentSubEditorView = null;

        _buttonSymbolSubEditorView?.Dispose();
        _buttonSymbolSubEditorView = null;

        VisitOptionsView?.Dispose();
        VisitOptionsView = null;

        DataContextHandler?.Dispose();
    }

    /// <summary>
    /// The list acts as a command menu: the first newly selected item's Tag picks which sub-editor
    /// to show.
    /// </summary>
    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem { } selectedItem)
        {
            return;
        }

        if (selectedItem.Tag != null)
        {
            ViewModel.ShowSubEditor((InflectorButtonEditorSubEditorType)selectedItem.Tag);
        }

        // Clearing the selection lets the same item be chosen again; the resulting
        // SelectionChanged has no added item and returns at the first check.
        selectedItem.IsSelected = false;
    }
}
