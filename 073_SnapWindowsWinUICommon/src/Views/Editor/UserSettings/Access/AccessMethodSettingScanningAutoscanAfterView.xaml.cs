/*
 * Lists the autoscan-after options as rows that open sub-editors. A chosen row's Tag is passed to
 * the view model's ShowSubEditor, and the view model's SubEditorViewModel is bound one way to the
 * inherited property that pushes or pops the sub-editor page. The static constructor builds the
 * binding description once for all instances. Each new view model gets a fresh binding context,
 * and disposal unhooks the list before the base page closes any open sub-editor.
 */
using System.Linq;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access;

public sealed partial class AccessMethodSettingScanningAutoscanAfterView : global::Snap.Windows.WinUI.Common.Views.Common.ParentEditorPage
{
    /// <summary>
    /// Shared by every instance and filled by the static constructor. That constructor runs before
    /// any instance exists, so InitializeBindings never reads this field unset.
    /// </summary>
    private static readonly global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView, global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel> BindingDescription;

    private global::Snap.Core.Common.SimpleOneWayBindingContext<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView, global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel> _bindingContext;

    public AccessMethodSettingScanningAutoscanAfterView()
    {
        this.InitializeComponent();

        ListView.SelectionChanged += ListViewSelectionChanged;
    }

    /// <summary>
    /// Gets an instance of the ViewModel for this view.
    /// </summary>
    public global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel ViewModel => (global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel)DataContext;

    protected override void InitializeBindings()
    {
        // Disposing the old context first keeps a page that is given a new view model from holding
        // bindings to two view models.
        _bindingContext?.Dispose();
        _bindingContext = null;

        _bindingContext = new global::Snap.Core.Common.SimpleOneWayBindingContext<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView, global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel>(this, ViewModel, BindingDescription, updateImmediately: true);
    }

    protected override void Dispose(bool disposing)
    {
        if(disposing)
        {
            ListView.SelectionChanged -= ListViewSelectionChanged;

            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, global::Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
    {
        if (e.AddedItems?.FirstOrDefault() is not global::Microsoft.UI.Xaml.Controls.ListViewItem listViewItem)
            return;

        if (listViewItem.Tag != null)
        {
            // The Tag must box an AmsAutoscanAfterSubEditorType. Rows whose Tag is null only have
            // their selection cleared.
            ViewModel.ShowSubEditor((global::Snap.Core.ViewModels.Editor.UserSettings.Access.AmsAutoscanAfterSubEditorType)listViewItem.Tag);
        }

        // Deselecting lets the same row be chosen again. The resulting SelectionChanged has no
        // added item and returns at the first check.
        listViewItem.IsSelected = false;
    }

    static AccessMethodSettingScanningAutoscanAfterView()
    {
        var bindingDescription = new global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView, global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel>();
        bindingDescription.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);

        AccessMethodSettingScanningAutoscanAfterView.BindingDescription = bindingDescription;
    }
}
