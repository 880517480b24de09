/*
 * Hosts an editor page for sending an IR signal. Its list opens sub-editors inside a Frame. A
 * static binding description copies the view model's SubEditorViewModel one way onto this page's
 * SubEditorViewModel property. That property's setter disposes the current sub-view, steps the
 * Frame back, and navigates to the view resolved for the new model. If the page is not loaded yet,
 * navigation waits behind a flag that OnLoaded reads. Picking the remote or button item asks the
 * view model to show that sub-editor, and the item is deselected right away.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Common.Command.IR;
using MvvmCross.ViewModels;
using System;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Animation;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR;

/// <summary>
/// A page that displays the send remote signal parameters editor view.
/// </summary>
public sealed partial class SendIrSignalParametersEditorView : ParentEditorPage
{
    private static readonly SimpleOneWayBindingDescription<SendIrSignalParametersEditorView, SendRemoteSignalParametersEditorViewModel> BindingDescription;
    private SimpleOneWayBindingContext<SendIrSignalParametersEditorView, SendRemoteSignalParametersEditorViewModel> _bindingContext;
    /// <summary>
    /// Set when a sub-editor model arrives before the page is loaded. OnLoaded navigates and clears
    /// it only when a view type is found for that model.
    /// </summary>
    private bool _navigateOnLoad;

    /// <summary>
    /// Creates an instance of SendIrSignalParametersEditorView.
    /// </summary>
    public SendIrSignalParametersEditorView()
    {
        InitializeComponent();
        // Removed again in Dispose(bool).
        ListView.SelectionChanged += ListViewSelectionChanged;
    }

    /// <summary>
    /// The view model corresponding to this view.
    /// </summary>
    public SendRemoteSignalParametersEditorViewModel ViewModel => (SendRemoteSignalParametersEditorViewModel)DataContext;

    /// <inheritdoc cref="ParentEditorPage"/>
    public override IMvxViewModel SubEditorViewModel
    {
        get => _subEditorViewModel;
        set
        {
            _subEditorViewModel = value;

            if (_subEditorView != null)
            {
                // Call dispose on whatever view we have currently...
                _subEditorView.Dispose();
                _subEditorView = null;
                // Clear any existing view. It'll get refreshed below in Frame.Navigate.
                Frame.GoBack();
            }

            // If we don't have anything to display.
            if (_subEditorViewModel == null)
            {
                return;
            }

            // Are we able to locate an appropriate view to display?
            var viewType = GetViewTypeFromViewModel(_subEditorViewModel);
            if (viewType != null)
            {
                // The model stays in _subEditorViewModel, so OnLoaded can look up the view type
                // again.
                if (!IsLoaded)
                {
                    _navigateOnLoad = true;
                    return;
                }

                Frame.Navigate(viewType, _subEditorViewModel, new SuppressNavigationTransitionInfo());
                // Kept so the next assignment can dispose it. It stays null when the Frame's
                // content is not IDisposable, and then the next assignment skips both Dispose and
                // GoBack.
                _subEditorView = Frame.Content as IDisposable;
            }
        }
    }

    /// <inheritdoc cref="ParentEditorPage"/>
    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);
        if (_navigateOnLoad && _subEditorViewModel != null)
        {
            var viewType = GetViewTypeFromViewModel(_subEditorViewModel);
            if (viewType != null)
            {
                Frame.Navigate(viewType, _subEditorViewModel, new SuppressNavigationTransitionInfo());
                _subEditorView = Frame.Content as IDisposable;
                _navigateOnLoad = false;
            }
        }

        // No remote to show. Navigate back.
        if (_subEditorViewModel == null && !ViewModel.HasRemote)
        {
            Frame.GoBack();
        }
    }

    /// <inheritdoc cref="ParentEditorPage"/>
    protected override void InitializeBindings()
    {
        // Disposing the old context first means that calling InitializeBindings again does not
        // leave an earlier binding still pushing values onto this page.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<SendIrSignalParametersEditorView, SendRemoteSignalParametersEditorViewModel>(this, ViewModel, BindingDescription, true);
    }

    /// <inheritdoc cref="ParentEditorPage"/>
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
        // Only the first added item counts. Events with no added items, such as the one raised by
        // the deselection below, return here.
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem item)
        {
            return;
        }
        if (item == RemoteListItem)
        {
            ViewModel.ShowSubEditor(SendRemoteSignalParametersEditorViewModel.SubEditorType.Remote);
        }
        else if (item == ButtonListItem)
        {
            ViewModel.ShowSubEditor(SendRemoteSignalParametersEditorViewModel.SubEditorType.Button);
        }
        // Clearing the selection lets the user pick the same item again, since an item that is
        // already selected would raise no new SelectionChanged.
        item.IsSelected = false;
    }

    /// <summary>
    /// Built once and shared by every instance. Its single entry feeds vm.SubEditorViewModel into
    /// this page's SubEditorViewModel setter, which drives all sub-editor navigation.
    /// </summary>
    static SendIrSignalParametersEditorView()
    {
        var desc = new SimpleOneWayBindingDescription<SendIrSignalParametersEditorView, SendRemoteSignalParametersEditorViewModel>();
        desc.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);
        BindingDescription = desc;
    }
}
