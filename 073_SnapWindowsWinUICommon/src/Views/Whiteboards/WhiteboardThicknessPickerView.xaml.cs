using Snap.Core.Common;
using Snap.Core.ViewModels.Whiteboards;
using Snap.Windows.WinUI.Common.Views.Common;

using System.Linq.Expressions;

namespace Snap.Windows.WinUI.Common.Views.Whiteboards;

/// <summary>
/// Dialog for letting the user choose a thickness setting on the pen and doodler.
/// </summary>
public sealed partial class WhiteboardThicknessPickerView : SnapDialog
{
    /// <summary>
    /// A description of how to bind up the controls of this view to the presented view model.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<WhiteboardThicknessPickerView, WhiteboardThicknessPickerViewModel> BindingDescription = new()
    {
        { v => v.PenWidth, vm => vm.DoodleWidth }
    };

    /// <summary>
    /// A SimpleOneWayBindingContext which manages the connection between this view and its ViewModel.
    /// </summary>
    private SimpleOneWayBindingContext<WhiteboardThicknessPickerView, WhiteboardThicknessPickerViewModel>? _bindingContext;

    /// <summary>
    /// The user-selected pen size.
    /// </summary>
    private float _penWidth = 0;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="viewModel">An instance of the <see cref="WhiteboardThicknessPickerViewModel"/>
    /// view-model with which this view will present controls for selecting the pen width settings.
    /// </param>
    public WhiteboardThicknessPickerView(WhiteboardThicknessPickerViewModel viewModel) : base(default)
    {
        InitializeComponent();

        // The view model is reached only through DataContextHandler, so it must be set before the
        // binding context below reads ViewModel.
        DataContextHandler.DataContext = viewModel;
        _bindingContext = new(this, ViewModel, BindingDescription, true);
    }

    /// <summary>
    /// Accesses our view model.
    /// </summary>
    public WhiteboardThicknessPickerViewModel ViewModel => (WhiteboardThicknessPickerViewModel)DataContextHandler.DataContext;

    /// <summary>
    /// Accesses or sets the user-selected pen size.
    /// </summary>
    public float PenWidth
    {
        get => _penWidth;
        // The one-way binding writes the view model's DoodleWidth here. The setter only stores the
        // value and raises no change notification.
        set => _penWidth = value;
    }

    /// <summary>
    /// Protected Dispose method. This breaks the connection between this view and its view model.
    /// </summary>
    /// <param name="disposing">True if managed objects need to be disposed.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _bindingContext?.Dispose();
            // Cleared so that a repeated Dispose finds null and does not dispose the binding
            // context twice.
            _bindingContext = default;
        }

        base.Dispose(disposing);
    }
}
