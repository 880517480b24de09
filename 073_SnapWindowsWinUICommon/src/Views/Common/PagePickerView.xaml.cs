/*
 * Shows a searchable list of pages and passes the user's picks to a PagePickerViewModel, which is
 * reached through the page's data context. The constructor hooks up the search box and list
 * handlers, and Dispose removes the same handlers. When the page loads, focus moves to the search
 * box. A tap on the box asks for the on-screen keyboard, and submitting a query takes focus away
 * again. A list selection becomes a single pick or a toggle, depending on the view model's
 * selection mode, and the list's own selection is cleared afterwards.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using MvvmCross.Commands;
using WinRT;
namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class PagePickerView : UnconventionalEditorPage
{
    public PagePickerView()
    {
        InitializeComponent();
        this.Loaded += PagePickerView_Loaded;
        this.SearchBox.QuerySubmitted += OnQuerySubmitted;
        this.PagePickerList.SelectionChanged += ListViewSelectionChanged;

        // The delegate is kept in a field so that Dispose can pass the same instance to
        // RemoveHandler.
        _searchBoxPointerReleasedHandler = OnSearchBoxPointerReleased;
        // Passing handledEventsToo as true lets the handler run even when the search box marks the
        // pointer release as handled itself.
        this.SearchBox.AddHandler(UIElement.PointerReleasedEvent, _searchBoxPointerReleasedHandler, handledEventsToo: true);
    }

    public PagePickerViewModel ViewModel
    {
        get => (PagePickerViewModel) this.DataContextHandler.DataContext;
        set => this.DataContextHandler.DataContext = value;
    }

    public static DependencyProperty NavigationBarVisibilityProperty =
        DependencyPropertyHelper.CreateDependencyProperty<PagePickerView>(
            nameof(NavigationBarVisibility), Visibility.Visible);

    public Visibility NavigationBarVisibility
    {
        get => (Visibility) GetValue(NavigationBarVisibilityProperty);
        set => SetValue(NavigationBarVisibilityProperty, value);
    }

    protected override void Dispose(bool disposing, bool unconventionalDispose)
    {
        if (disposing)
        {
            this.SearchBox.RemoveHandler(UIElement.PointerReleasedEvent, _searchBoxPointerReleasedHandler);
            this.Loaded -= PagePickerView_Loaded;
            this.SearchBox.QuerySubmitted -= OnQuerySubmitted;
            this.PagePickerList.SelectionChanged -= ListViewSelectionChanged;
        }

        base.Dispose(disposing, unconventionalDispose);
    }

    private void PagePickerView_Loaded(object sender, RoutedEventArgs e)
    {
        SearchBox.SafeFocus(FocusState.Programmatic);
    }

    private readonly PointerEventHandler _searchBoxPointerReleasedHandler;

    private async void ListViewSelectionChanged(Object sender, SelectionChangedEventArgs e)
    {
        // The placeholder row shown when a search finds nothing is ignored.
        if (this.PagePickerList.SelectedItem is LockablePageInfo pageInfo &&
            pageInfo is not NoResultsPageInfoStub)
        {
            if (this.ViewModel.SelectionMode == CollectionSelectionMode.Single)
            {
                await this.ViewModel.SelectPageAsync(pageInfo);
            }
            else
            {
                await this.ViewModel.ToggleSelectionAsync(pageInfo);
            }
        }

        // Clearing the selection lets the same row be chosen again. The reset raises
        // SelectionChanged once more, but SelectedItem is then null, so nothing is passed to the
        // view model.
        this.PagePickerList.SelectedIndex = -1;
    }

    private void OnQuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs e)
    {
        if (sender is AutoSuggestBox autoSuggestBox)
        {
            // Taking focus away from the box after a query is submitted.
            TextControlHelper.LoseFocusFrom(autoSuggestBox);
        }
    }

    private void OnSearchBoxPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // Runs on every tap on the box, so the input pane can reopen even while the box already
        // has focus.
        TextControlHelper.TryShowInputPane(SearchBox);
    }
}
