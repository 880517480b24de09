/*
 * Hosts a symbol picker inside a content dialog. A one-way binding copies the dialog view model's
 * SymbolPickerViewModel into this view's property of the same name. Each assignment replaces the
 * hosted SymbolPickerView, and the current picker gets focus when the dialog loads.
 */
using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class SymbolPickerDialogView
{
    /// <summary>
    /// A single entry maps the view model's SymbolPickerViewModel onto this view's
    /// SymbolPickerViewModel.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<SymbolPickerDialogView, SymbolPickerDialogViewModel> _bindingDescription = new()
    {
        { v => v.SymbolPickerViewModel, vm => vm.SymbolPickerViewModel }
    };
    private SimpleOneWayBindingContext<SymbolPickerDialogView, SymbolPickerDialogViewModel> _bindingContext;
    private SymbolPickerView _symbolPickerView;

    public SymbolPickerDialogView(SymbolPickerDialogViewModel viewModel) : base("SnapContentDialogStyle")
    {
        InitializeComponent();
        DataContextHandler.DataContext = viewModel;
    }
    
    public SymbolPickerDialogViewModel ViewModel => (SymbolPickerDialogViewModel)DataContext;

    public SymbolPickerViewModel SymbolPickerViewModel
    {
        get => _symbolPickerView?.ViewModel;
        set
        {
            // The old picker is removed from the container and disposed before a new one is
            // created, so only one child is ever hosted. Assigning null leaves the container
            // empty.
            if (_symbolPickerView is not null)
            {
                SymbolPickerContainer.Children.Remove(_symbolPickerView);
                _symbolPickerView?.Dispose();
                _symbolPickerView = null;
            }
            if (value is not null)
            {
                _symbolPickerView = new SymbolPickerView(value) { Padding = new Thickness(5) };
                SymbolPickerContainer.Children.Add(_symbolPickerView);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Disposing the binding context first stops it from assigning SymbolPickerViewModel
            // while the picker is being torn down.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _symbolPickerView?.Dispose();
            _symbolPickerView = null;
        }

        base.Dispose(disposing);
    }

    protected override void InitializeBindings()
    {
        // Any earlier context is disposed before a new one is bound to the current ViewModel, so
        // repeated calls never leave two bindings active.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<SymbolPickerDialogView, SymbolPickerDialogViewModel>(this, ViewModel, _bindingDescription, true);
        base.InitializeBindings();
    }

    protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        base.OnLoaded(sender, routedEventArgs);
        // Does nothing if no picker view model has been assigned yet.
        _symbolPickerView?.HandleFocus(FocusState.Programmatic);
    }
}
