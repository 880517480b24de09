/*
 * Lists the button preferences as rows that open sub-editors. A chosen row's Tag goes to the view
 * model's ShowSubEditor, and the view model's SubEditorViewModel flows one way into the inherited
 * property that pushes or pops the sub-editor page. Bindings are rebuilt for each new view model.
 */
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Windows.WinUI.Common.Views.Common;
namespace Snap.Windows.WinUI.Common.Views.Editor.Button;
/// <summary>
///     Page used to edit the button language in the SNAP editor
/// </summary>
public sealed partial class ButtonEditorPreferencesView : ParentEditorPage
{
    private static readonly SimpleOneWayBindingDescription<ButtonEditorPreferencesView,
        ButtonEditorPreferencesViewModel> BindingDescription = new()
    {
        { v => v.SubEditorViewModel, vm => vm.SubEditorViewModel }
    };

    private SimpleOneWayBindingContext<ButtonEditorPreferencesView, ButtonEditorPreferencesViewModel>?
        _bindingContext;

    public ButtonEditorPreferencesView()
    {
        InitializeComponent();
        ListView.SelectionChanged += ListViewSelectionChanged;
    }

    public ButtonEditorPreferencesViewModel ViewModel =>
        (ButtonEditorPreferencesViewModel)DataContext;

    /// <inheritdoc />
    protected override void InitializeBindings()
    {
        // Drops the previous view model's binding first, so a page given a new view model never
        // holds two contexts writing SubEditorViewModel.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<ButtonEditorPreferencesView, ButtonEditorPreferencesViewModel>(this,
            ViewModel, BindingDescription, true);
    }

    /// <inheritdoc />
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
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem addedItem)
        {
            return;
        }

        // The section header has no Tag; the language row's Tag holds its sub-editor type.
        if (addedItem.Tag is not null)
        {
            // The Tag must box this enum type, or the unboxing cast throws.
            ViewModel.ShowSubEditor((ButtonEditorPreferencesSubEditorType)addedItem.Tag);
        }

        // Clearing the selection lets the same row open its sub-editor again. The SelectionChanged
        // this raises has nothing added and returns early.
        addedItem.IsSelected = false;
    }
}
