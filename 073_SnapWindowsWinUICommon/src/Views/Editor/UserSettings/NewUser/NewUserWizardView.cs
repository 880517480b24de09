/*
 * Hosts the new-user wizard as a Grid and keeps a translate animation on its Next button in step
 * with the view model. A one-way binding, rebuilt for each new data context, copies NextEnabled
 * into EnableNextPage, whose setter restarts or stops the storyboard. The view model's
 * SelectionChanged event runs the same update. Dispose releases the binding, event handler,
 * storyboard, navigation stack and data context handler.
 */
using System;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using WinRT;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class NewUserWizardView : Grid, IDisposable, IDataContextHandlerOwner
{
    public NewUserWizardView(NewUserWizardViewModel viewModel)
    {
        InitializeComponent();

        DataContextHandler = new DataContextHandler(this, viewModel);
    }

    public NewUserWizardViewModel ViewModel => (NewUserWizardViewModel)DataContext;
    public bool EnableNextPage
    {
        get => _enableNextPage;
        set
        {
            _enableNextPage = value;
            UpdateNextButtonAnimation();
        }
    }

    #region IDataContextHandlerOwner Members

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
        // The previous binding is disposed first so the earlier view model no longer pushes values
        // into this view.
        _bindingContext?.Dispose();
        _bindingContext = null;

        _bindingContext = new SimpleOneWayBindingContext<
            NewUserWizardView,
            NewUserWizardViewModel>(this, ViewModel, BindingDescription, true);

        ViewModel.SelectionChanged += UpdateNextButtonAnimation;
    }

    #endregion

    #region Component DataBinder

    /// <summary>
    /// Static, so every instance shares one description, which maps the view model's NextEnabled
    /// onto the view's EnableNextPage.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<
            NewUserWizardView,
            NewUserWizardViewModel>
        BindingDescription =
            new SimpleOneWayBindingDescription<
                NewUserWizardView,
                NewUserWizardViewModel>
                {
                    { v => v.EnableNextPage, vm => vm.NextEnabled }
                };

    private SimpleOneWayBindingContext<
        NewUserWizardView,
        NewUserWizardViewModel> _bindingContext;

    #endregion

    #region Next Button Animation

    private bool _enableNextPage;
    private Storyboard _nextButtonStoryBoard;

    /// <summary>
    /// Reads ViewModel.NextEnabled rather than the field, so the result is the same whether the
    /// setter or SelectionChanged calls it. When enabled, the shared TranslateStoryboard is
    /// stopped, retargeted to the current button and restarted. If no button is found, the
    /// storyboard stays stopped.
    /// </summary>
    private void UpdateNextButtonAnimation()
    {
        if (ViewModel.NextEnabled)
        {
            _nextButtonStoryBoard?.Stop();
            _nextButtonStoryBoard = null;

            var buttonRoot = FindNextButtonFromItem();
            if (buttonRoot == null) return;

            Storyboard.SetTarget(TranslateStoryboard, buttonRoot);
            _nextButtonStoryBoard = TranslateStoryboard;

            _nextButtonStoryBoard.Begin();
        }
        else
        {
            _nextButtonStoryBoard?.Stop();
            _nextButtonStoryBoard = null;
        }
    }

    private UIElement FindNextButtonFromItem()
    {
        // Uses the view's own NextButton when ShowNextButton is set. Otherwise it searches
        // NavigationStack for an element named "NextButton", which can return null.
        return ViewModel.ShowNextButton
            ? NextButton
            : NavigationStack.FindChild("NextButton");
    }

    #endregion Next Button Animation

    #region IDispose Pattern

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            _bindingContext?.Dispose();
            _bindingContext = null;

            if(ViewModel != null)
                ViewModel.SelectionChanged -= UpdateNextButtonAnimation;

            _nextButtonStoryBoard?.Stop();
            _nextButtonStoryBoard = null;

            NavigationStack.Dispose();
            NavigationStack = null;

            DataContextHandler?.Dispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion IDisposable Pattern

    public static void SetHighlightVisibility(DependencyObject parentItem, Visibility visibility)
    {
        // The normal element gets the opposite visibility: Visible highlights collapse it, and any
        // other value shows it. A null parent changes nothing.
        if (parentItem?.FindChild("HighlightElement") is { } highlightItem)
            highlightItem.Visibility = visibility;
        if (parentItem?.FindChild("NormalElement") is { } normalItem)
            normalItem.Visibility = visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
    }
}
