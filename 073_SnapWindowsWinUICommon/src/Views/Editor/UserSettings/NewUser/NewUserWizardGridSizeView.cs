/*
 * Code-behind for a wizard step that shows a list of grid sizes and a preview canvas. A static
 * constructor builds one binding description, shared by all instances, that maps the view model's
 * SelectedGridDimension onto this view's property of the same name. InitializeBindings builds a
 * per-instance binding context from it. UnconventionalDispose releases that context and unhooks
 * the Loaded handler. A non-null selection scrolls the list to that item, and the Loaded handler
 * repeats the scroll once the list has loaded.
 */
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using MvvmCross;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class NewUserWizardGridSizeView
{
    static NewUserWizardGridSizeView()
    {
        var bindingDesc = new SimpleOneWayBindingDescription<NewUserWizardGridSizeView, NewUserWizardGridSizeViewModel>();

        bindingDesc.Add(
            view => view.SelectedGridDimension,
            vm => vm.SelectedGridDimension);
        
        BindingDescription = bindingDesc;
    }
    
    public NewUserWizardGridSizeView()
    {
        InitializeComponent();

        GridSizeListView.Loaded += GridSizeListViewLoaded;
    }

    /// <summary>
    /// A direct cast, so a DataContext of another type throws InvalidCastException, while a null
    /// DataContext yields null.
    /// </summary>
    public NewUserWizardGridSizeViewModel ViewModel=> (NewUserWizardGridSizeViewModel) DataContext;
    
    private static readonly SimpleOneWayBindingDescription<NewUserWizardGridSizeView, NewUserWizardGridSizeViewModel> BindingDescription;

    private SimpleOneWayBindingContext<NewUserWizardGridSizeView, NewUserWizardGridSizeViewModel>? _bindingContext;

    private NewUserWizardGridSizePickerItem? _selectedGridDimension;

    public NewUserWizardGridSizePickerItem? SelectedGridDimension
    {
        get => _selectedGridDimension;
        set
        {
            _selectedGridDimension = value;

            if (_selectedGridDimension != null)
            {
                GridSizeListView.ScrollIntoView(_selectedGridDimension);
            }
            else
            {
                // Clear the preview grid.
                SelectedGridDimensionCanvasControl.NumRows = 0;
                SelectedGridDimensionCanvasControl.NumColumns = 0;
            }
        }
    }
    
    protected override void InitializeBindings()
    {
        // The existing context is disposed before a new one is made, so calling this again
        // replaces the context instead of leaving two alive.
        _bindingContext?.Dispose();
        _bindingContext = null;
        
        _bindingContext = new SimpleOneWayBindingContext<NewUserWizardGridSizeView, NewUserWizardGridSizeViewModel>(
            this,
            ViewModel,
            BindingDescription,
            updateImmediately: true);        
    }

    protected override void UnconventionalDispose(bool disposing)
    {
        if (disposing)
        {
            GridSizeListView.Loaded -= GridSizeListViewLoaded;
            
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.UnconventionalDispose(disposing);
    }

    /// <summary>
    /// If the selection was set before the list finished loading, this scrolls to it now.
    /// </summary>
    private void GridSizeListViewLoaded(object sender, RoutedEventArgs e)
    {
        if (_selectedGridDimension != null)
        {
            GridSizeListView.ScrollIntoView(_selectedGridDimension);
        }
    }
}
