/*
 * Shows a button's content editor by keeping one child ContentEditorView inside
 * ContentEditorContainer. A one-way binding copies the view model's ContentEditorViewModel into
 * this view's property. The property setter then swaps the child editor. When the control loads,
 * focus moves to that child. Dispose releases the binding, the child editor and the data context
 * handler.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Button.Content;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Core.ViewModels;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button.Content;

/// <summary>
/// SubEditorView for the button content
/// </summary>
public sealed partial class ButtonContentSubEditorView: UserControl, IDisposable, IDataContextHandlerOwner   {
    /// <summary>
    /// Has one entry, so only ContentEditorViewModel flows from the view model into the view.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ButtonContentSubEditorView, ButtonContentSubEditorViewModel> ViewModelBindingDescription = new() {
        { v => v.ContentEditorViewModel, vm => vm.ContentEditorViewModel }
    };

    private ContentEditorView?                                                                                                     _contentEditorView;
    private SimpleOneWayBindingContext<ButtonContentSubEditorView, ButtonContentSubEditorViewModel>?                               _viewModelBinding;

    public ButtonContentSubEditorView(ButtonContentSubEditorViewModel viewModel) {
        this.InitializeComponent();

        Loaded += OnLoaded;
        DataContextHandler = new DataContextHandler(this, viewModel);
    }

    public ButtonContentSubEditorViewModel ViewModel => (ButtonContentSubEditorViewModel) DataContext;

    /// <summary>
    /// Gets or sets the ViewModel for the content editor.
    /// </summary>
    public ContentEditorViewModel? ContentEditorViewModel {
        // Reads through the child view, so it returns null whenever no child editor is attached.
        get => _contentEditorView?.ViewModel;
        set {
            // The old child is removed and disposed before a new one is created, so the container
            // holds at most one editor.
            if (_contentEditorView != null) {
                // Detach old ViewModel
                ContentEditorContainer.Children.Remove(_contentEditorView);
                _contentEditorView?.Dispose();
                this._contentEditorView = null;
            }

            // A null value leaves the container empty.
            if (value is null) {
                return;
            }

            // Attach new ViewModel
            _contentEditorView = new ContentEditorView(value);
            ContentEditorContainer.Children.Add(_contentEditorView);
        }
    }

    public DataContextHandler DataContextHandler { get; }

    /// <summary>
    /// The previous binding is disposed first so an old view model stops pushing values into this
    /// view.
    /// </summary>
    public void HandleNewDataContext() {
        // Unhook any existing binding
        _viewModelBinding?.Dispose();
        _viewModelBinding = null;
        // With no view model, no binding exists and the child editor is left as it is.
        if (ViewModel is null) {
            return;
        }

        // Setup bindings for new ViewModel
        _viewModelBinding = new SimpleOneWayBindingContext<ButtonContentSubEditorView, ButtonContentSubEditorViewModel>(this, ViewModel, ViewModelBindingDescription, updateImmediately: true);
    }

    public void Dispose() {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    public void OnLoaded(object sender, RoutedEventArgs e) {
        // Focuses the editor only if a child was already attached when the control loaded.
        _contentEditorView?.HandleFocus(FocusState.Programmatic);
    }

    private void Dispose(bool disposing) {
        // Only the disposing path does cleanup; a false argument releases nothing.
        if (!disposing) {
            return;
        }

        Loaded -= OnLoaded;
        _viewModelBinding?.Dispose();
        _viewModelBinding = null;
        _contentEditorView?.Dispose();
        _contentEditorView = null;
        DataContextHandler?.Dispose();
    }
}
