/*
 * Binds the timer dialog to its view model and, whenever accessibility bounds are refreshed,
 * copies the on-screen rectangles of each timer option button and the close button into their
 * view-model entries.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Content;

public sealed partial class VisualTimerDialogView
{
    public VisualTimerDialogView(BehaviorSupportDialogViewModelBase viewModel) : base(viewModel)
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// The hard cast throws if DataContext holds any other type.
    /// </summary>
    public VisualTimerDialogViewModel ViewModel => (VisualTimerDialogViewModel) DataContext;

    /// <inheritdoc />
    protected override void OnUpdateAccessibilityBounds()
    {
        base.OnUpdateAccessibilityBounds();

        // ButtonData index i is paired with grid container i; a container that isn't realized
        // yields null, so that entry keeps its earlier bounds.
        for (var i = 0; i < ViewModel.ButtonData.Length; i++)
        {
            var dataViewModel = ViewModel.ButtonData[i];
            var element = TimerOptionsGridView.ContainerFromIndex(i)?.FindChild("OptionButton");
            if (element != null)
            {
                dataViewModel.AccessibilityBounds = element.ToApplicationRect().ToBritezaAccessRect();
            }
        }

        ViewModel.ExitButtonData.AccessibilityBounds = CloseButton.ToApplicationRect().ToBritezaAccessRect();
    }
}
