/*
 * A content dialog that asks for a new page and hosts a symbol picker view created from its view
 * model. A one-way binding copies the view model's picker view model into the view's property. The
 * property's setter then swaps the hosted picker view inside SymbolPickerContainer, and disposal
 * tears down both the binding context and the picker.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using System.Linq.Expressions;
using WinRT;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class NewPageDialogView : SnapDialog
{
    /// <summary>
    /// Static and shared by all instances: it maps the view model's SymbolPickerViewModel onto this
    /// view's property of the same name, one way only.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<NewPageDialogView, NewPageDialogViewModel> BindingDescription = new()
    {
        { v => v.SymbolPickerViewModel, vm => vm.SymbolPickerViewModel }
    };

    private SimpleOneWayBindingContext<NewPageDialogView, NewPageDialogViewModel> _bindingContext;
    private SymbolPickerView _symbolPickerView;

    public NewPageDialogView(NewPageDialogViewModel dataContext)
        : base("SnapContentDialogStyle")
    {
        // InitializeComponent runs before the data context is set, so SymbolPickerContainer and
        // PageNameTextBox exist before any code uses them.
        InitializeComponent();

        DataContextHandler.DataContext = dataContext;
    }

    /// <summary>
    /// The direct cast throws if DataContext holds another type.
    /// </summary>
    public NewPageDialogViewModel ViewModel => (NewPageDialogViewModel)DataContext;

    public SymbolPickerViewModel SymbolPickerViewModel
    {
        get => _symbolPickerView?.ViewModel;
        // Any previously hosted picker view is detached from the container and disposed before a
        // new one is built. Assigning null leaves the container without a picker, and assigning
        // the same view model again still builds a fresh view.
        set
        {
            if (_symbolPickerView != null)
            {
                SymbolPickerContainer.Children.Remove(_symbolPickerView);
                _symbolPickerView?.Dispose();
                _symbolPickerView = null;
            }

            if (value != null)
            {
                _symbolPickerView = new SymbolPickerView(value)
                {
                    Padding = new Thickness(5)
                };
                SymbolPickerContainer.Children.Add(_symbolPickerView);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _bindingContext?.Dispose();
            _bindingContext = null;

            _symbolPickerView?.Dispose();
            _symbolPickerView = null;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Any earlier binding context is disposed first, so calling this again does not leave two
    /// contexts writing to the view.
    /// </summary>
    protected override void InitializeBindings()
    {
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<NewPageDialogView, NewPageDialogViewModel>(this, ViewModel, BindingDescription, true);

        base.InitializeBindings();
    }

    protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        base.OnLoaded(sender, routedEventArgs);
        // The focus call comes after the base load handling, so the page name box takes keyboard
        // focus once the dialog appears.
        PageNameTextBox.SafeFocus(FocusState.Programmatic);
    }
}
