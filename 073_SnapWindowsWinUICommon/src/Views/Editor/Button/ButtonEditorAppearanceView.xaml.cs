/*
 * Code-behind for a page that edits a button's appearance. It binds its SubEditorViewModel one way
 * from the view model and turns a tap on a list item into a request to open the matching
 * sub-editor. InitializeBindings rebuilds the binding context on each call, and Dispose detaches
 * the selection handler and releases that context.
 */
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Button;
using System.Linq;
using System.Linq.Expressions;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button;

/// <summary>
/// Allows user to edit the appearance of a button
/// </summary>
public sealed partial class ButtonEditorAppearanceView : ParentEditorPage
{
    /// <inheritdoc />
    public ButtonEditorAppearanceView()
    {
        this.InitializeComponent();
        // The ListView exists only after InitializeComponent, so the handler must be attached
        // after it.
        this.ListView.SelectionChanged += this.ListViewSelectionChanged;
    }
    /// <summary>
    /// Defines the bindings between <see cref="ButtonEditorAppearanceView"/> and <see cref="ButtonEditorAppearanceViewModel"/>
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ButtonEditorAppearanceView, ButtonEditorAppearanceViewModel> BindingDescription = new()
    {
        // Note: Currently compiled bindings do not work on dynamically loaded views.
        { v => v.SubEditorViewModel, vm => vm.SubEditorViewModel },
    };

    /// <summary>
    /// Strongly-typed ViewModel property
    /// </summary>
    public ButtonEditorAppearanceViewModel ViewModel => (ButtonEditorAppearanceViewModel)this.DataContext;

    private SimpleOneWayBindingContext<ButtonEditorAppearanceView, ButtonEditorAppearanceViewModel>? _bindingContext;

    /// <inheritdoc/>
    protected override void InitializeBindings()
    {
        // Any previous context is disposed first, so repeated calls leave only one binding set
        // active.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new(this, this.ViewModel, BindingDescription, true);
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.ListView.SelectionChanged -= this.ListViewSelectionChanged;

            _bindingContext?.Dispose();
            _bindingContext = null;
        }
        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only the first newly selected item matters; deselection events have no added item and
        // return here.
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem addedItem) return;

        if (addedItem.Tag is not null)
        {
            // The cast throws if a Tag holds anything other than this enum type.
            this.ViewModel.ShowSubEditor((ButtonEditorAppearanceSubEditorType)addedItem.Tag);
        }
        // Clearing the selection lets the same item be tapped again to reopen its sub-editor.
        addedItem.IsSelected = false;
    }
}
