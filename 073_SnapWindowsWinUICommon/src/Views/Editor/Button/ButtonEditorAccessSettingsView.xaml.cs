/*
 * Code-behind for an editor page whose list entries act as buttons that open access-setting
 * sub-editors. The view model's SubEditorViewModel is linked to the view through a binding context
 * that is rebuilt each time bindings initialize and released on dispose. Picking a tagged list
 * entry asks the view model to show the matching sub-editor, and the selection is then cleared.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Windows.WinUI.Common.Views.Common;
namespace Snap.Windows.WinUI.Common.Views.Editor.Button;
/// <summary>
///     Page used to edit eye gaze per button settings in the SNAP editor
/// </summary>
public sealed partial class ButtonEditorAccessSettingsView : ParentEditorPage
{
    /// <summary>
    /// Shared by all instances; it pairs the view's SubEditorViewModel with the view model's
    /// property of the same name.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ButtonEditorAccessSettingsView,
        ButtonEditorAccessSettingsViewModel> BindingDescription = new()
    {
        { v => v.SubEditorViewModel, vm => vm.SubEditorViewModel }
    };

    private SimpleOneWayBindingContext<ButtonEditorAccessSettingsView, ButtonEditorAccessSettingsViewModel>?
        _bindingContext;

    /// <summary>
    ///     Initializes an instance of the <see cref="ButtonEditorAccessSettingsView" /> class
    /// </summary>
    public ButtonEditorAccessSettingsView()
    {
        InitializeComponent();
        ListView.SelectionChanged += ListViewSelectionChanged;
    }

    /// <summary>
    ///     ViewModel for this view - the base DataContext property but cast as a ButtonEditorAccessSettingsViewModel
    /// </summary>
    public ButtonEditorAccessSettingsViewModel ViewModel =>
        (ButtonEditorAccessSettingsViewModel)DataContext;

    /// <inheritdoc />
    protected override void InitializeBindings()
    {
        // Disposing the previous context first means repeated initialization never leaves an old
        // context tied to an earlier view model.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<ButtonEditorAccessSettingsView, ButtonEditorAccessSettingsViewModel>(this,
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
    
        // Only the first added item counts, and entries that are not ListViewItem become null and
        // are ignored.
        var addedItem = e.AddedItems?.FirstOrDefault() as ListViewItem;

        if (addedItem is null)
        {
            return;
        }

        if (addedItem.Tag is not null)
        {
            // The Tag must hold a ButtonEditorAccessSettingsSubEditorType, or this cast throws.
            ViewModel.ShowSubEditor((ButtonEditorAccessSettingsSubEditorType)addedItem.Tag);
        }

        // Deselecting lets the same entry be chosen again; the resulting SelectionChanged has no
        // added items and returns early.
        addedItem.IsSelected = false;
    }
}
