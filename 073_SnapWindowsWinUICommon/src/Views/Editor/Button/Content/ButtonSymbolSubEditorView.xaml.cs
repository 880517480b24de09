/*
 * Builds a button symbol editor whose only changing part is a nested symbol picker view. A one-way
 * binding description, built once in the static constructor, copies the view model's
 * StandaloneSymbolPickerViewModel into the matching property here. That property's setter swaps
 * the picker inside StandaloneSymbolPickerContainer. HandleNewDataContext rebinds to the current
 * view model, and Loaded moves focus into the picker.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button.Content;

public sealed partial class ButtonSymbolSubEditorView : UserControl, IDisposable, IDataContextHandlerOwner
{
    // ViewModelBinding
    private static readonly SimpleOneWayBindingDescription<ButtonSymbolSubEditorView,
            Core.ViewModels.Editor.Button.Content.ButtonSymbolSubEditorViewModel> ViewModelBindingDescription;
    /// <summary>
    /// Child picker now in the container; null when no picker view model has been supplied.
    /// </summary>
    private SymbolPickerView? _standaloneSymbolPickerView;
    private SimpleOneWayBindingContext<ButtonSymbolSubEditorView,
        Core.ViewModels.Editor.Button.Content.ButtonSymbolSubEditorViewModel>? _viewModelBinding;

    public ButtonSymbolSubEditorView(Core.ViewModels.Editor.Button.Content.ButtonSymbolSubEditorViewModel viewModel)
    {
        InitializeComponent();
        // Unhooked again in Dispose(bool).
        Loaded += OnLoaded;
        DataContextHandler = new DataContextHandler(this, viewModel);
    }

    /// <summary>
    /// An explicit cast: a null DataContext yields null, while a DataContext of another type throws
    /// InvalidCastException.
    /// </summary>
    public Core.ViewModels.Editor.Button.Content.ButtonSymbolSubEditorViewModel? ViewModel =>
        (Core.ViewModels.Editor.Button.Content.ButtonSymbolSubEditorViewModel?) DataContext;

    public Core.ViewModels.Common.SymbolPickerViewModel? StandaloneSymbolPickerViewModel
    {
        get => _standaloneSymbolPickerView?.ViewModel;
        set
        {
            // The old picker is removed from the container before disposal, so the container keeps
            // no disposed child. Even the same view model builds a fresh picker, and null only
            // clears.
            if (_standaloneSymbolPickerView != null)
            {
                StandaloneSymbolPickerContainer.Children.Remove(_standaloneSymbolPickerView);
                _standaloneSymbolPickerView?.Dispose();
                _standaloneSymbolPickerView = null;
            }

            if (value != null)
            {
                _standaloneSymbolPickerView = new SymbolPickerView(value);
                StandaloneSymbolPickerContainer.Children.Add(_standaloneSymbolPickerView);
            }
        }
    }

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
        // Drops any earlier binding first, so only one binding context is alive; with no view
        // model the picker keeps whatever it last held.
        _viewModelBinding?.Dispose();
        _viewModelBinding = null;

        if (ViewModel == null) return;

        _viewModelBinding =
            new SimpleOneWayBindingContext<ButtonSymbolSubEditorView,
                Core.ViewModels.Editor.Button.Content.ButtonSymbolSubEditorViewModel>(this,
                ViewModel, ViewModelBindingDescription, true);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Only a picker present at load time is focused here; one created later by the setter is
        // not.
        _standaloneSymbolPickerView?.HandleFocus(FocusState.Programmatic);
    }

    private void Dispose(bool disposing)
    {
        if (!disposing) return;
        Loaded -= OnLoaded;
        // The binding is released before the picker it feeds, then the handler from the
        // constructor.
        _viewModelBinding?.Dispose();
        _viewModelBinding = null;
        _standaloneSymbolPickerView?.Dispose();
        _standaloneSymbolPickerView = null;

        DataContextHandler?.Dispose();
    }

    static ButtonSymbolSubEditorView()
    {
        SimpleOneWayBindingDescription<ButtonSymbolSubEditorView,
                Core.ViewModels.Editor.Button.Content.ButtonSymbolSubEditorViewModel> viewModelBindingDescription =
            new SimpleOneWayBindingDescription<ButtonSymbolSubEditorView,
                Core.ViewModels.Editor.Button.Content.ButtonSymbolSubEditorViewModel>();
        // Shared by every instance: the single mapping pairs this view's property with the view
        // model's property of the same name.
        viewModelBindingDescription
            .Add(v => v.StandaloneSymbolPickerViewModel, vm => vm.StandaloneSymbolPickerViewModel);
        ViewModelBindingDescription = viewModelBindingDescription;
    }
}
