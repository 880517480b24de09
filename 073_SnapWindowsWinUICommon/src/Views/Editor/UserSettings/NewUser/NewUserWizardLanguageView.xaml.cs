/*
 * Lets the user pick a language from a list bound to a NewUserWizardLanguageViewModel held in
 * DataContextHandler. The constructor wires the list's Loaded and ItemClick handlers: loading
 * scrolls the current SelectedLanguage into view, a click writes the clicked item back to
 * SelectedLanguage, and Dispose detaches both handlers.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

/// <summary>
/// NewUserWizardLanguageView XAML page view to pick student language.
/// </summary>
public sealed partial class NewUserWizardLanguageView : DataContextControl
{
    public NewUserWizardLanguageView(NewUserWizardLanguageViewModel viewModel)
    {
        // InitializeComponent must run first so LanguagePickerList exists before handlers attach.
        InitializeComponent();
        LanguagePickerList.ItemClick += OnLanguageItemClick;
        LanguagePickerList.Loaded += OnListViewLoaded;
        DataContextHandler.DataContext = viewModel;
    }

    public NewUserWizardLanguageViewModel ViewModel
    {
        get => (NewUserWizardLanguageViewModel)DataContextHandler.DataContext;
        set
        {
            DataContextHandler.DataContext = value;
            // Bindings.Update makes the compiled bindings re-read from the new view model.
            Bindings.Update();
        }
    }

    protected override void Dispose(bool disposing, bool unconventionalDispose = false)
    {
        if (disposing)
        {
            // Detaching only on disposing releases the list's references back to this view.
            LanguagePickerList.ItemClick -= OnLanguageItemClick;
            LanguagePickerList.Loaded -= OnListViewLoaded;
        }

        base.Dispose(disposing, unconventionalDispose);
    }

    /// <summary>
    /// Method that keeps current item in view.
    /// </summary>
    /// <param name="sender">source</param>
    /// <param name="e">event</param>
    private void OnListViewLoaded(object sender, RoutedEventArgs e)
    {
        // The null-conditional check skips scrolling when there is no view model or no selection
        // yet.
        if (ViewModel?.SelectedLanguage is not null)
        {
            LanguagePickerList.ScrollIntoView(ViewModel.SelectedLanguage);
        }
    }

    /// <summary>
    /// ItemClick handler for the LanguagePickerList.
    /// </summary>
    private void OnLanguageItemClick(object sender, ItemClickEventArgs e)
    {
        // Clicks on anything other than a LanguageInfoItem leave the selection unchanged.
        if (e.ClickedItem is not LanguageInfoItem clickedLanguage)
        {
            return;
        }

        ViewModel.SelectedLanguage = clickedLanguage;
    }
}
