/*
 * A WinUI editor page that turns list taps into sub-editor requests on its view model and copies
 * the view model's sub-editor view model onto the page through a one-way binding. The static
 * constructor builds one binding description shared by every instance. InitializeBindings creates
 * this page's binding context from that description, and Dispose unhooks the selection handler and
 * releases the context.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet;

public sealed partial class PageSetContentDeveloperView : ParentEditorPage
{
    private static readonly Core.Common.SimpleOneWayBindingDescription<PageSetContentDeveloperView, PageSetContentDeveloperViewModel> BindingDescription;
    private Core.Common.SimpleOneWayBindingContext<PageSetContentDeveloperView, PageSetContentDeveloperViewModel>? _bindingContext;

    public PageSetContentDeveloperView()
    {
        InitializeComponent();
        ListView.SelectionChanged += OnSelectionChanged;
    }

    public PageSetContentDeveloperViewModel ViewModel => (PageSetContentDeveloperViewModel)DataContext;

    protected override void InitializeBindings()
    {
        // Releasing any earlier context before creating a new one keeps repeated initialization
        // from leaving two bindings alive.
        _bindingContext?.Dispose();
        _bindingContext = null;

        _bindingContext = new Core.Common.SimpleOneWayBindingContext<PageSetContentDeveloperView, PageSetContentDeveloperViewModel>(this, ViewModel, BindingDescription, true);
    }

    protected override void Dispose(bool disposing)
    {
        if(disposing)
        {
            ListView.SelectionChanged -= OnSelectionChanged;
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only the first added item counts, and items without a Tag are ignored; the Tag is cast
        // directly, so it must hold a PageSetContentDeveloperSubEditorType.
        if(e.AddedItems?.FirstOrDefault() is ListViewItem listViewItem && listViewItem.Tag is not null)
        {
            ViewModel.ShowSubEditor((PageSetContentDeveloperSubEditorType)listViewItem.Tag);
            // Deselecting lets the same item be tapped again; the SelectionChanged this raises has
            // no added items, so the handler does nothing.
            listViewItem.IsSelected = false;
        }
    }

    static PageSetContentDeveloperView()
    {
        Core.Common.SimpleOneWayBindingDescription<PageSetContentDeveloperView, PageSetContentDeveloperViewModel> simpleOneWayBindingDescription = new();
        // Copies the view model's SubEditorViewModel into the page's property of the same name.
        simpleOneWayBindingDescription.Add((PageSetContentDeveloperView v) => v.SubEditorViewModel, (PageSetContentDeveloperViewModel vm) => vm.SubEditorViewModel);
        BindingDescription = simpleOneWayBindingDescription;
    }
}
