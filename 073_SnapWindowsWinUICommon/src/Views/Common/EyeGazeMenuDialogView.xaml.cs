/*
 * Hosts the eye-gaze menu dialog for an EyeGazeMenuDialogViewModel, sizes the dialog to its button
 * panel, reports Loading and Visible dialog states to the page set, and copies the on-screen
 * bounds of three buttons into their button view models.
 */
using Windows.Foundation;
using Microsoft.UI.Xaml;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.EntityModel;
using Snap.Core.Common;
using WinRT;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class EyeGazeMenuDialogView : AccessibleSnapDialog
{
    public EyeGazeMenuDialogView(EyeGazeMenuDialogViewModel dataContext)
    {
        InitializeComponent();
        DataContextHandler.DataContext = dataContext;
    }

    /// <summary>
    /// The cast throws if DataContext holds another type, and yields null when it is empty.
    /// </summary>
    public new EyeGazeMenuDialogViewModel ViewModel => (EyeGazeMenuDialogViewModel)DataContext;

    protected override Size ArrangeOverride(Size finalSize)
    {
        base.ArrangeOverride(finalSize);
        // The panel is placed at the origin at its measured size, and that size is returned, so
        // the dialog ignores finalSize.
        ButtonPanel.Arrange(new Rect(0, 0, ButtonPanel.DesiredSize.Width, ButtonPanel.DesiredSize.Height));
        return ButtonPanel.DesiredSize;
    }

    protected override void NotifyPageUiStateChangeBegin()
    {
        // Null-conditional calls make this a no-op without a view model or page set.
        ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(PageUiState.Loading, PageType.Dialog);
    }

    protected override void NotifyPageUiStateChangeEnd()
    {
        ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(PageUiState.Visible, PageType.Dialog);
    }

    protected override void OnUpdateAccessibilityBounds()
    {
        base.OnUpdateAccessibilityBounds();
        // Unlike the notify methods, this dereferences ViewModel without a null check.
        ViewModel.PlayPauseButtonViewModel.AccessibilityBounds = PlayPauseButton.ToApplicationRect().ToBritezaAccessRect();
        ViewModel.SleepButtonViewModel.AccessibilityBounds = SleepButton.ToApplicationRect().ToBritezaAccessRect();
        ViewModel.NativeEyeGazeButtonViewModel.AccessibilityBounds = NativeEyeGazeButton.ToApplicationRect().ToBritezaAccessRect();
    }
}
