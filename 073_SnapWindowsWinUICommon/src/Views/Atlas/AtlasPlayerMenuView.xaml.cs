/*
 * Dialog view for the atlas player menu that reports loading and visible page states to the
 * page-set view model, and copies the on-screen rectangles of its exit, back, library, restart and
 * move buttons into the matching view models for accessibility.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Atlas;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Foundation;
using WindowActivatedEventArgs = Microsoft.UI.Xaml.WindowActivatedEventArgs;
using FrameworkElement = Microsoft.UI.Xaml.FrameworkElement;

namespace Snap.Windows.WinUI.Common.Views.Atlas;

public sealed partial class AtlasPlayerMenuView : AccessibleSnapDialog
{
  public AtlasPlayerMenuView(AtlasPlayerMenuViewModel viewModel)
  {
    InitializeComponent();
    DataContextHandler.DataContext = viewModel;
  }

  /// <summary>
  /// A null DataContext gives null here, while a DataContext of any other type throws on the cast.
  /// </summary>
  public AtlasPlayerMenuViewModel ViewModel => (AtlasPlayerMenuViewModel)DataContext;

  protected override void NotifyPageUiStateChangeBegin()
  {
    // Null-conditional access lets this run when the view model or page set is null.
    ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(PageUiState.Loading, PageType.PageSetPage);
  }

  protected override void NotifyPageUiStateChangeEnd()
  {
    ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(PageUiState.Visible, PageType.PageSetPage);
  }

  protected override void OnUpdateAccessibilityBounds()
  {
    base.OnUpdateAccessibilityBounds();
    // Unlike the notify methods, this assumes ViewModel and each button view model are non-null.
    ViewModel.ExitButtonData.AccessibilityBounds = CustomExitButton.ToApplicationRect().ToBritezaAccessRect();
    ViewModel.BackButtonViewModel.AccessibilityBounds = BackButton.ToApplicationRect().ToBritezaAccessRect();
    ViewModel.LibraryButtonViewModel.AccessibilityBounds = LibraryButton.ToApplicationRect().ToBritezaAccessRect();
    ViewModel.RestartButtonViewModel.AccessibilityBounds = RestartButton.ToApplicationRect().ToBritezaAccessRect();
    ViewModel.MoveButtonViewModel.AccessibilityBounds = MoveButton.ToApplicationRect().ToBritezaAccessRect();
  }
}
