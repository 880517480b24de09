/*
 * Builds the editor for a common message button by hosting a nested ButtonContentSubEditorView in
 * ContentEditorContainer. A one-way binding description, made once per type in the static
 * constructor, copies the view model's ButtonContentSubEditorViewModel into the property here.
 * That property's setter tears down the old child view and creates a new one for any non-null
 * value. HandleNewDataContext rebuilds the binding for the current view model.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button.Content;

public sealed partial class CommonMessageButtonEditorView : UserControl, IDisposable, IDataContextHandlerOwner
{
    // ViewModelBinding
    private static readonly SimpleOneWayBindingDescription<CommonMessageButtonEditorView,
        Core.ViewModels.Editor.Button.Content.CommonMessageButtonEditorViewModel> ViewModelBindingDescription;
    /// <summary>
    /// Nested content editor now shown; null until the binding supplies a view model.
    /// </summary>
    private ButtonContentSubEditorView? _buttonContentSubEditorView;
    private SimpleOneWayBindingContext<CommonMessageButtonEditorView,
        Core.ViewModels.Editor.Button.Content.CommonMessageButtonEditorViewModel>? _viewModelBinding;

    public CommonMessageButtonEditorView(Core.ViewModels.Editor.Button.Content.CommonMessageButtonEditorViewModel viewModel)
    {
        InitializeComponent();
        DataContextHandler = new DataContextHandler(this, viewModel);
    }

    /// <summary>
    /// A null DataContext gives null; a DataContext of another type makes this explicit cast throw
    /// InvalidCastException.
    /// </summary>
    public Core.ViewModels.Editor.Button.Content.CommonMessageButtonEditorViewModel? ViewModel =>
        (Core.ViewModels.Editor.Button.Content.CommonMessageButtonEditorViewModel?) DataContext;

    public Core.ViewModels.Editor.Button.Content.ButtonContentSubEditorViewModel? ButtonContentSubEditorViewModel
    {
        get => _buttonContentSubEditorView?.ViewModel;
        set
        {
            // Removing before disposing keeps a disposed view out of ContentEditorContainer.
            if (_buttonContentSubEditorView != null)
            {
                ContentEditorContainer.Children.Remove(_buttonContentSubEditorView);
                _buttonContentSubEditorView?.Dispose();
                _buttonContentSubEditorView = null;
            }

            // A null value leaves the container empty, and assigning the same view model again
            // still builds a new child view.
            if (value == null)
            {
                return;
            }

            _buttonContentSubEditorView = new ButtonContentSubEditorView(value);
            ContentEditorContainer.Children.Add(_buttonContentSubEditorView);
        }
    }

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
        // Releasing the earlier binding first keeps a single live binding context.
        _viewModelBinding?.Dispose();
        _viewModelBinding = null;

        if (ViewModel == null) return;

        _viewModelBinding =
            new SimpleOneWayBindingContext<CommonMessageButtonEditorView,
                Core.ViewModels.Editor.Button.Content.CommonMessageButtonEditorViewModel>(this, ViewModel,
                ViewModelBindingDescription, true);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (!disposing) return;
        // The binding goes before the child view it feeds, then the DataContextHandler made in the
        // constructor.
        _viewModelBinding?.Dispose();
        _viewModelBinding = null;

        _buttonContentSubEditorView?.Dispose();
        _buttonContentSubEditorView = null;

        DataContextHandler?.Dispose();
    }

    static CommonMessageButtonEditorView()
    {
        SimpleOneWayBindingDescription<CommonMessageButtonEditorView,
            Core.ViewModels.Editor.Button.Content.CommonMessageButtonEditorViewModel> viewModelBindingDescription =
                new SimpleOneWayBindingDescription<CommonMessageButtonEditorView,
                    Core.ViewModels.Editor.Button.Content.CommonMessageButtonEditorViewModel>();
        // This one mapping is the only link between the view model and the setter above.
        viewModelBindingDescription
            .Add(v => v.ButtonContentSubEditorViewModel, vm => vm.ButtonContentSubEditorViewModel);
        ViewModelBindingDescription = viewModelBindingDescription;
    }
}
