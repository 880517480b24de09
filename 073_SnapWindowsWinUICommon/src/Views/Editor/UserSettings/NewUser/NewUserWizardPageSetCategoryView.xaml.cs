/*
 * Shows a wizard page whose selected category follows the view model, keeping that item scrolled
 * into view and the list focused. A shared binding description maps the view model's
 * SelectedCategory onto this view's property. Each InitializeBindings call replaces the binding
 * context, and disposal detaches it along with the Loaded handler. Scrolling happens both when the
 * selection changes and when the list loads.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class NewUserWizardPageSetCategoryView : WizardPageBase
{
    private static readonly SimpleOneWayBindingDescription<NewUserWizardPageSetCategoryView, NewUserWizardPageSetCategoryViewModel> BindingDescription;

    /// <summary>
    /// Built once per type, so every instance shares the same description.
    /// </summary>
    static NewUserWizardPageSetCategoryView()
    {
        var binding = new SimpleOneWayBindingDescription<NewUserWizardPageSetCategoryView, NewUserWizardPageSetCategoryViewModel>();

        binding.Add(v => v.SelectedCategory, vm => vm.SelectedCategory);

        BindingDescription = binding;
    }

    private SimpleOneWayBindingContext<NewUserWizardPageSetCategoryView, NewUserWizardPageSetCategoryViewModel> _bindingContext;
    
    private NewUserWizardPageSetCategoryItem? _selectedCategory;
    
    public NewUserWizardPageSetCategoryView()
    {
        this.InitializeComponent();

        this.ListView.Loaded += OnListViewLoaded;
    }

    public NewUserWizardPageSetCategoryViewModel? ViewModel => (NewUserWizardPageSetCategoryViewModel)this.DataContext;

    public NewUserWizardPageSetCategoryItem? SelectedCategory
    {
        get => _selectedCategory;
        set
        {
            _selectedCategory = value;
            // Runs on every assignment, including null; with null, the list is only focused.
            ScrollSelectedItemIntoView();
        }
    }
    
    protected override void InitializeBindings()
    {
        base.InitializeBindings();
        // The old context is disposed first so it stops feeding values into this view before the
        // new one is attached.
        _bindingContext?.Dispose();
        _bindingContext = null;

        _bindingContext = new SimpleOneWayBindingContext<NewUserWizardPageSetCategoryView, NewUserWizardPageSetCategoryViewModel>(
            this, this.ViewModel, BindingDescription, updateImmediately: true);
    }

    protected override void UnconventionalDispose(bool disposing)
    {
        if (disposing)
        {
            this.ListView.Loaded -= OnListViewLoaded;
            
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.UnconventionalDispose(disposing);
    }

    private void OnListViewLoaded(object sender, RoutedEventArgs e)
    {
        // Scrolls again once the list has loaded, so a selection set before then is brought into
        // view.
        ScrollSelectedItemIntoView();
    }

    private void ScrollSelectedItemIntoView()
    {
        if (_selectedCategory != null)
        {
            this.ListView?.ScrollIntoView(_selectedCategory);
        }

        // Focus is taken even when nothing is selected.
        this.ListView.Focus(FocusState.Programmatic);
    }
}
