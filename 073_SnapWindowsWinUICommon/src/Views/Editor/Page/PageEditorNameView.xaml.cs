/*
 * Hosts a page-name editor whose content editor child view is built and swapped as the view
 * model's ContentEditorViewModel changes, driven by a static one-way binding description. Picking
 * the language list item asks the view model to show its language picker, then clears the
 * selection. Disposal unhooks the selection handler and disposes the child view and binding
 * context.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Windows.WinUI.Common.Views.Common;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Snap.Windows.WinUI.Common.Views.Editor.Page;

public sealed partial class PageEditorNameView:
    ParentEditorPage
{
    #region public properties

    public PageEditorNameViewModel ViewModel => (PageEditorNameViewModel) DataContext;

    public Snap.Core.ViewModels.ContentEditorViewModel? ContentEditorViewModel
    {
        get => _contentEditorView?.ViewModel;
        // The old child is removed and disposed before any new one is built, so a null value just
        // empties the container, and even the same value produces a fresh view.
        set
        {
            if (_contentEditorView is not null)
            {
                ContentEditorContainer.Children.Remove(_contentEditorView);
                _contentEditorView?.Dispose();
                _contentEditorView = null;
            }

            if (value is not null)
            {
                _contentEditorView = new ContentEditorView(value);
                ContentEditorContainer.Children.Add(_contentEditorView);
            }
        }
    }

    #endregion

    #region Construction and Cleanup

    public PageEditorNameView()
    {
        InitializeComponent();
        ListView.SelectionChanged += OnListViewSelectionChanged;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ListView.SelectionChanged -= OnListViewSelectionChanged;
            _contentEditorView?.Dispose();
            _contentEditorView = null;
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    #endregion

    #region Base class overrides
    protected override void InitializeBindings()
    {
        // Dropping any earlier context keeps repeated calls from leaving two contexts pushing
        // updates.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<PageEditorNameView, PageEditorNameViewModel>(this, ViewModel,
            BindingDescription, true);

        base.InitializeBindings();
    }

    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);
        // Focus moves only when a content editor already exists at load time.
        _contentEditorView?.HandleFocus(FocusState.Programmatic);
    }
    #endregion

    #region private methods
    private void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (ListView.SelectedItem is not ListViewItem selectedItem)
        {
            return;
        }

        if (selectedItem == LanguageListViewItem)
        {
            ViewModel.ShowLanguagePickerViewModel();
        }

        // Clearing the selection lets the same item fire again on its next click; the selection
        // change this causes arrives with no selected item and hits the early return.
        selectedItem.IsSelected = false;
    }
    #endregion

    #region Private Data members

    /// <summary>
    /// Static, so all instances share one mapping of view properties to view-model properties.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<PageEditorNameView, PageEditorNameViewModel> BindingDescription =
        new SimpleOneWayBindingDescription<PageEditorNameView, PageEditorNameViewModel>()
            .Add(v => v.ContentEditorViewModel, vm => vm.ContentEditorViewModel)
            .Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);

    private SimpleOneWayBindingContext<PageEditorNameView, PageEditorNameViewModel>? _bindingContext;
    private ContentEditorView? _contentEditorView;
    #endregion
}
