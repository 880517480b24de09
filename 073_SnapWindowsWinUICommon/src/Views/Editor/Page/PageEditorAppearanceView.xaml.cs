using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Page;

/// <summary>
/// The detailed appearance editor for a PageEditor
/// </summary>
public sealed partial class PageEditorAppearanceView : ParentEditorPage
{
    /// <summary>
    /// Shared by every instance; maps the view model's SubEditorViewModel one way onto the view.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<PageEditorAppearanceView, PageEditorAppearanceViewModel> BindingDescription;

    private SimpleOneWayBindingContext<PageEditorAppearanceView, PageEditorAppearanceViewModel> _bindingContext;

    static PageEditorAppearanceView()
    {
        var description = new SimpleOneWayBindingDescription<PageEditorAppearanceView, PageEditorAppearanceViewModel>();
        description.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);
        BindingDescription = description;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public PageEditorAppearanceView()
    {
        InitializeComponent();
        ListView.SelectionChanged += ListViewSelectionChanged;
    }

    /// <summary>
    /// ViewModel for this View
    /// </summary>
    public new PageEditorAppearanceViewModel ViewModel => (PageEditorAppearanceViewModel)DataContext;

    /// <summary>
    /// Initialize XAML bindings
    /// </summary>
    protected override void InitializeBindings()
    {
        // If bindings are initialised again, the earlier context is disposed before a new one
        // replaces it.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new(this, ViewModel, BindingDescription, true);
    }

    /// <summary>
    /// Disposes long-lived resources
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Detached here so a disposed view no longer opens the sub-editor.
            ListView.SelectionChanged -= ListViewSelectionChanged;
            _bindingContext?.Dispose();
            _bindingContext = null;
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Handles the selection change event for the list view. Opens the color sub-editor when the
    /// color item is chosen and then deselects the chosen item.
    /// </summary>
    /// <param name="sender">The list view whose selection has changed</param>
    /// <param name="e">The event data containing information about the selection change</param>
    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        object selectedItem = e.AddedItems?.FirstOrDefault();

        // Items are declared directly as ListViewItem containers. An empty or null AddedItems, as
        // from the deselection below, returns here.
        if (selectedItem is not ListViewItem listViewItem) return;

        if (listViewItem == ColorListViewItem)
        {
            ViewModel.ShowColorSubEditor();
        }
        // Deselecting lets a second tap on the same item raise SelectionChanged again, because in
        // Single mode picking an already selected item does not. It re-enters this handler with no
        // added items.
        listViewItem.IsSelected = false;
    }
}
