/*
 * Code-behind for a page that lists mouse-click sub-editors and hands a picked entry to the view
 * model. A one-way binding description, built once in the static constructor, copies the view
 * model's SubEditorViewModel onto the view's property of the same name. InitializeBindings builds
 * a fresh binding context against the current DataContext. The selection handler opens the
 * sub-editor stored in the item's Tag and then clears the selection. Dispose unhooks that handler
 * and releases the context.
 */
#nullable enable
using Snap.Core.ViewModels.Editor.Common.Command.AccessIt;
using Snap.Windows.WinUI.Common.Converters;
using Snap.Windows.WinUI.Common.Views.Common;
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Snap.Core;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt;

public sealed partial class SendMouseClicksParametersView : ParentEditorPage
{
    private static readonly SimpleOneWayBindingDescription<SendMouseClicksParametersView, SendMouseClicksParametersViewModel> BindingDescription;
    private SimpleOneWayBindingContext<SendMouseClicksParametersView, SendMouseClicksParametersViewModel>? _bindingContext;

    public SendMouseClicksParametersView()
    {
        InitializeComponent();
        MainListView.SelectionChanged += MainListView_SelectionChanged;
    }

    public SendMouseClicksParametersViewModel? ViewModel => (SendMouseClicksParametersViewModel?)DataContext;

    protected override void InitializeBindings()
    {
        // Dispose the old context first so a DataContext change leaves no earlier binding still
        // pushing updates.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<SendMouseClicksParametersView, SendMouseClicksParametersViewModel>(
            this, ViewModel, BindingDescription, updateImmediately:true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            MainListView.SelectionChanged -= MainListView_SelectionChanged;
            _bindingContext?.Dispose();
            _bindingContext = null;
        }
        base.Dispose(disposing);
    }
    private void MainListView_SelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        // Only ListViewItem containers are handled; plain data items or an empty AddedItems are
        // ignored.
        if (args.AddedItems?.FirstOrDefault() is not ListViewItem listItem)
        {
            return;
        }

        if (listItem.Tag != null)
        {
            // A non-null Tag must be a SendMouseClicksParametersSubEditor, or the cast throws
            // InvalidCastException.
            ViewModel?.ShowSubEditor((SendMouseClicksParametersSubEditor)listItem.Tag);
        }
        // Clearing the selection lets the same item be picked again and raise SelectionChanged
        // once more.
        listItem.IsSelected = false;
    }

    static SendMouseClicksParametersView()
    {
        var bindingDescription = new SimpleOneWayBindingDescription<SendMouseClicksParametersView, SendMouseClicksParametersViewModel>();
        bindingDescription.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);

        BindingDescription = bindingDescription;
    }
}
