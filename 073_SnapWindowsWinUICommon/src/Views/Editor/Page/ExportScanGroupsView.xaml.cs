using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Page;

/// <summary>
/// Dialog for exporting groups of scan page files in the Workspace page.
/// </summary>
public sealed partial class ExportScanGroupsView : SnapDialog
{
    /// <summary>
    /// Constructor; use the dialog with VisualTreeHelper.OpenPopup.
    /// </summary>
    /// <param name="viewModel">Runtime data to use in the view.</param>
    public ExportScanGroupsView(ExportScanGroupsViewModel viewModel)
        : base("SnapContentDialogStyle")
    {
        InitializeComponent();
        DataContextHandler.DataContext = viewModel; // Triggers DataContextChanged event
    }

    /// <summary>
    /// Gets the dialog's runtime data.
    /// </summary>
    public ExportScanGroupsViewModel ViewModel
        => (ExportScanGroupsViewModel)DataContext;

    /// <summary>
    /// Gets or sets the view model that backs the pages picker view.
    /// </summary>
    public Core.ViewModels.Common.PagesPickerViewModel? PagesPickerViewModel
    {
        // The getter reads the view model directly, while the setter is fed by the one-way binding
        // below, so it runs whenever the view model's picker changes.
        get => ViewModel.PagesPickerViewModel;
        set
        {
            // Clear any existing pages picker in the display
            if (_pagesPickerView != null)
            {
                // Detach the old view before disposing it so the visual tree never holds a
                // disposed picker view.
                PagesPickerContainer.Children.Remove(_pagesPickerView);
                _pagesPickerView?.Dispose();
                _pagesPickerView = null;
            }
            // A null picker leaves the container empty.
            if (value == null)
            {
                return;
            }
            _pagesPickerView = new PagesPickerView(value);
            PagesPickerContainer.Children.Add(_pagesPickerView);
        }
    }

    /// <summary>
    /// Cleans up resources used by the view.
    /// </summary>
    /// <param name="disposing">True when the Dispose method was explicitly called.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _pagesPickerView?.Dispose();
            _pagesPickerView = null;
            _bindingContext?.Dispose();
            _bindingContext = null;
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Updates the view's data bindings.
    /// </summary>
    protected override void InitializeBindings()
    {
        // Dispose any earlier context first so bindings to a previous view model stop pushing
        // values into this view.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<ExportScanGroupsView, ExportScanGroupsViewModel>(
            this, ViewModel, BindingDescription, true);
        base.InitializeBindings(); // Call this last
    }

    #region Data Members

    /// <summary>
    /// This is shared by all instances. Its entry copies the view model's picker into the property
    /// whose setter rebuilds the picker view.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ExportScanGroupsView, ExportScanGroupsViewModel>
        BindingDescription = new()
    {
        { v => v.PagesPickerViewModel, vm => vm.PagesPickerViewModel }
    };
    private SimpleOneWayBindingContext<ExportScanGroupsView, ExportScanGroupsViewModel>? _bindingContext;
    private PagesPickerView? _pagesPickerView;

    #endregion Data Members
}
