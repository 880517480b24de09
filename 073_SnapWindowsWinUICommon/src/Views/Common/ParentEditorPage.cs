namespace Snap.Windows.WinUI.Common.Views.Common;

using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using MvvmCross.ViewModels;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Common;
using System;

/// <summary>
/// An editor page that opens its view model's sub-editor as the next page of the same frame.
/// </summary>
public class ParentEditorPage : EditorPage
{
    protected IMvxViewModel _subEditorViewModel;
    protected IDisposable _subEditorView;

    /// <summary>
    /// Set through the page's binding to the view model's SubEditorViewModel. The open sub-editor
    /// page is disposed and popped before the new one is pushed; a null value only closes it.
    /// </summary>
    public virtual IMvxViewModel SubEditorViewModel
    {
        get => _subEditorViewModel;
        set
        {
            _subEditorViewModel = value;

            if (_subEditorView != null)
            {
                _subEditorView.Dispose();
                _subEditorView = null;
                Frame.GoBack();
            }

            if (_subEditorViewModel == null)
                return;

            // Modal view models are shown elsewhere, not pushed onto the frame.
            var viewType = GetViewTypeFromViewModel(_subEditorViewModel);
            if (viewType != null && !(_subEditorViewModel is ModalViewModel))
            {
                Frame.Navigate(viewType, _subEditorViewModel, new SuppressNavigationTransitionInfo());
                _subEditorView = Frame.Content as IDisposable;
            }
        }
    }

    protected virtual Type GetViewTypeFromViewModel(IMvxViewModel viewModel)
        => PanelLoadingViewHelper.GetViewTypeFromViewModel(viewModel);

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // Coming back from the sub-editor page (its back button) closes it, so the next sub-editor
        // is pushed from this page instead of popping this one.
        if (e.NavigationMode == NavigationMode.Back && _subEditorView != null)
        {
            _subEditorView.Dispose();
            _subEditorView = null;
        }

        base.OnNavigatedTo(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _subEditorView?.Dispose();
            _subEditorView = null;
        }

        base.Dispose(disposing);
    }
}
