/*
 * Shows a page set's about editor, where list entries open sub-editors. A one-way binding copies
 * the view model's SubEditorViewModel into the view, and picking a tagged list item asks the view
 * model to show that sub-editor, then clears the selection.
 */
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet;

public sealed partial class PageSetAboutView : ParentEditorPage
{
    protected override void InitializeBindings()
    {
        // Any earlier binding context is disposed first, so that rebinding leaves only one context
        // updating the view.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<PageSetAboutView, PageSetAboutViewModel>(
            this,
            ViewModel,
            BindingDescription,
            true
        );
    }

    private static readonly SimpleOneWayBindingDescription<PageSetAboutView, PageSetAboutViewModel>
        BindingDescription =
            new()
            {
                { v => v.SubEditorViewModel, vm => vm.SubEditorViewModel }
            };

    private SimpleOneWayBindingContext<PageSetAboutView, PageSetAboutViewModel>? _bindingContext;

    public PageSetAboutView()
    {
        InitializeComponent();
        ListView.SelectionChanged += OnSelectionChanged;
    }

    public PageSetAboutViewModel ViewModel => (PageSetAboutViewModel)DataContext;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ListView.SelectionChanged -= OnSelectionChanged;
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only a ListViewItem with a non-null Tag acts, and its Tag must hold a
        // PageSetAboutSubEditorType value for the cast below.
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem { Tag: not null } item)
        {
            return;
        }

        ViewModel.ShowSubEditor((PageSetAboutSubEditorType)item.Tag);

        // Clearing the selection lets a later click on the same item raise SelectionChanged again.
        item.IsSelected = false;
    }
}
