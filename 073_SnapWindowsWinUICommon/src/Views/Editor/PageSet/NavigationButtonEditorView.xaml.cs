/*
 * Editor view for navigation button settings: choosing a row in its list asks the view model to
 * open the matching sub-editor, and a one-way binding copies the view model's SubEditorViewModel
 * onto the view. Every instance shares one binding description, built once in the static
 * constructor. Dispose unhooks the selection handler and releases the binding context.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using MvvmCross;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Common;
using System.Linq;
using System.Linq.Expressions;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet;

public sealed partial class NavigationButtonEditorView
{
    #region Fields
    private SimpleOneWayBindingContext<NavigationButtonEditorView, NavigationButtonEditorViewModel> _bindingContext;
    #endregion

    #region Object Initializers
    public NavigationButtonEditorView()
    {
        InitializeComponent();
        // Setup event listener
        ListView.SelectionChanged += ListViewSelectionChanged;
    }
    #endregion

    #region Properties
    /// <summary>
    /// A plain cast of DataContext, so a DataContext of any other type throws.
    /// </summary>
    public NavigationButtonEditorViewModel ViewModel => (NavigationButtonEditorViewModel)DataContext;
    #endregion

    #region Methods
    protected override void InitializeBindings()
    {
        // Setup bindings
        _bindingContext?.Dispose();
        _bindingContext = null;
        // Any earlier context is disposed first, so repeated calls leave only one live binding.
        _bindingContext = new SimpleOneWayBindingContext<NavigationButtonEditorView, NavigationButtonEditorViewModel>(
                this,
                ViewModel,
                BindingDescription,
                updateImmediately: true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Tear down event listener
            ListView.SelectionChanged -= ListViewSelectionChanged;
            // Tear down bindings
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Show the sub-editor for the appropriate item
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem listViewItem)
        {
            return;
        }
        if (listViewItem.Tag != null)
        { // If not, all of the items are read-only
            // The Tag must hold a NavigationButtonPreferencesSubEditorType value; a Tag of any
            // other type makes this unboxing cast throw.
            ViewModel.ShowSubEditor((NavigationButtonPreferencesSubEditorType)listViewItem.Tag);
        }
        // Deselect the item
        listViewItem.IsSelected = false;
    }
    #endregion

    #region Static Properties
    private static readonly SimpleOneWayBindingDescription<NavigationButtonEditorView, NavigationButtonEditorViewModel> BindingDescription;
    #endregion

    #region Static Constructors
    static NavigationButtonEditorView()
    {
        // Maps the view's SubEditorViewModel to the view model's property of the same name.
        BindingDescription =
            new SimpleOneWayBindingDescription<NavigationButtonEditorView, NavigationButtonEditorViewModel>
            {
                // Note that we don't bind the locale-dependent string properties here
                {
                    v => v.SubEditorViewModel,
                    vm => vm.SubEditorViewModel
                }
            };
    }
    #endregion
}
