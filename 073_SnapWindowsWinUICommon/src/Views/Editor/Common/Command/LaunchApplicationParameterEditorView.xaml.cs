/*
 * Code-behind for the launch-application parameter editor. It lets the user pick a file to set the
 * view model's custom URI, passes whitelist clicks to the view model's selection, and hosts a
 * nested student-center editor view. A static one-way binding description feeds the view model's
 * nested editor view model into this view's matching property, whose setter swaps the hosted child
 * view. Dispose unhooks the click handler and releases the binding context and child view.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command;

public sealed partial class LaunchApplicationParameterEditorView
{
    /// <summary>
    /// Built once in the static constructor and shared by every instance; each instance only
    /// creates its own context from it.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<LaunchApplicationParameterEditorView, LaunchApplicationParameterEditorViewModel> _bindingDescription;
    private SimpleOneWayBindingContext<LaunchApplicationParameterEditorView, LaunchApplicationParameterEditorViewModel> _bindingContext;
    private LaunchStudentCenterEditorView _launchStudentCenterEditorView;

    static LaunchApplicationParameterEditorView()
    {
        var bindingDescription = new SimpleOneWayBindingDescription<LaunchApplicationParameterEditorView, LaunchApplicationParameterEditorViewModel>();
        bindingDescription.Add(v => v.LaunchStudentCenterEditorViewModel, vm => vm.LaunchStudentCenterEditorViewModel);
        _bindingDescription = bindingDescription;
    }

    public LaunchApplicationParameterEditorView()
    {
        InitializeComponent();

        this.BrowseCommand = new MvxAsyncCommand(this.ShowFileBrowseDialog);

        this.Whitelist.ItemClick += this.OnWhitelistItemClick;
    }

    public LaunchApplicationParameterEditorViewModel ViewModel => (LaunchApplicationParameterEditorViewModel)this.DataContext;
        
    public IMvxCommand BrowseCommand { get; }

    public LaunchStudentCenterEditorViewModel LaunchStudentCenterEditorViewModel
    {
        get => this._launchStudentCenterEditorView?.ViewModel;
        // Any existing child view is removed from the panel and disposed first, so assigning a
        // value again always builds a new child; null just hides the list item.
        set
        {
            if (this._launchStudentCenterEditorView != null)
            {
                this.CustomEditorParent.Children.Remove(this._launchStudentCenterEditorView);
                this._launchStudentCenterEditorView.UnconventionalDispose();
                this._launchStudentCenterEditorView = null;
            }

            if (value == null)
            {
                this.CustomEditorListViewItem.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            }
            else
            {
                this._launchStudentCenterEditorView = new LaunchStudentCenterEditorView(value);
                this.CustomEditorParent.Children.Add(this._launchStudentCenterEditorView);
                this.CustomEditorListViewItem.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            }
        }
    }

    protected override void InitializeBindings()
    {
        // The old context is disposed before a new one is made, so a repeated call never leaves
        // two contexts bound to this view.
        this._bindingContext?.Dispose();
        this._bindingContext = null;

        this._bindingContext = new SimpleOneWayBindingContext<LaunchApplicationParameterEditorView, LaunchApplicationParameterEditorViewModel>(this, ViewModel, _bindingDescription, true);

        base.InitializeBindings();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.Whitelist.ItemClick -= this.OnWhitelistItemClick;

            this._bindingContext?.Dispose();
            this._bindingContext = null;

            // The child is disposed here but not removed from the panel.
            this._launchStudentCenterEditorView?.UnconventionalDispose();
            this._launchStudentCenterEditorView = null;
        }

        base.Dispose(disposing);
    }

    private async Task ShowFileBrowseDialog()
    {
        var picker = new global::Windows.Storage.Pickers.FileOpenPicker()
        {
            SuggestedStartLocation = global::Windows.Storage.Pickers.PickerLocationId.ComputerFolder
        };

        // The picker needs the owning window's handle before it can be shown.
        picker.InitializeForWindow(this.GetParentWindow());

        // The "*" entry lets any file be chosen, not only .exe files.
        picker.FileTypeFilter.Add("*");
        picker.FileTypeFilter.Add(".exe");

        var file = await picker.PickSingleFileAsync();

        // A null file means the user cancelled, and the view model is left unchanged.
        if (file != null)
        {
            if (!String.IsNullOrEmpty(file.Path))
            {
                ViewModel.CustomUri = new Uri(file.Path);
            }
            else
            {
                // Without a path no URI can be built, so the view model is flagged as holding an
                // invalid URI.
                ViewModel.SetCustomUriInvalidError();
            }
        }
    }

    private void OnWhitelistItemClick(object sender, ItemClickEventArgs e)
    {
        // Clicked items of any other type are ignored.
        if (e.ClickedItem is WhitelistApplicationItem wlApp)
        {
            ViewModel.SelectedWhitelistApplication = wlApp;
        }
    }
}
