/*
 * Lists scanning-pattern options and, when one is picked, asks the view model to open that
 * sub-editor, then clears the selection. A one-way binding copies the view model's
 * SubEditorViewModel onto the page. It is rebuilt on each InitializeBindings call and released in
 * Dispose.
 */
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access;

public sealed partial class AccessMethodSettingScanningPatternView : ParentEditorPage
{
    private static readonly SimpleOneWayBindingDescription<AccessMethodSettingScanningPatternView, AccessMethodSettingScanningPatternViewModel> BindingDescription = new()
    {
        {
            v => v.SubEditorViewModel,
            vm => vm.SubEditorViewModel
        },
    };

    private SimpleOneWayBindingContext<AccessMethodSettingScanningPatternView, AccessMethodSettingScanningPatternViewModel>? _bindingContext;

    public AccessMethodSettingScanningPatternView()
    {
        InitializeComponent();
        ListView.SelectionChanged += ListViewSelectionChanged;
    }

    public AccessMethodSettingScanningPatternViewModel ViewModel => (AccessMethodSettingScanningPatternViewModel)DataContext;

    protected override void InitializeBindings()
    {
        // Releases the context from an earlier call before one is built for the current
        // DataContext.
        _bindingContext?.Dispose();
        _bindingContext = null;

        _bindingContext = new SimpleOneWayBindingContext<AccessMethodSettingScanningPatternView, AccessMethodSettingScanningPatternViewModel>(this, ViewModel, BindingDescription, true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ListView.SelectionChanged -= ListViewSelectionChanged;

            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only ListViewItem containers are handled, and items without a Tag leave the view model
        // untouched.
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem item)
            return;

        if (item.Tag is not null)
        {
            // Tag must hold an AmsScanPatternSubEditorType value, or the cast throws.
            ViewModel.ShowSubEditor((AmsScanPatternSubEditorType)item.Tag);
        }

        // Deselecting lets the same item be picked again. The resulting SelectionChanged has no
        // added items, so the handler returns early.
        item.IsSelected = false;
    }
}
