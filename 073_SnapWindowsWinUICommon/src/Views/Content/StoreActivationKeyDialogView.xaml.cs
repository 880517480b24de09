/*
 * Builds a SnapDialog with a named content style, hands the given activation-key view model to a
 * data-context handler, and reads the view's DataContext back as that view model type.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using PInvoke;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Foundation;

namespace Snap.Windows.WinUI.Common.Views.Content;

/// <summary>
/// Dialog in which the user enters a store activation key
/// </summary>
public sealed partial class StoreActivationKeyDialogView : SnapDialog
{
    public StoreActivationKeyDialogView(StoreActivationKeyDialogViewModel viewModel)
        : base("SnapContentDialogStyle")
    {
        InitializeComponent();
        DataContextHandler.DataContext = viewModel;
    }

    /// <summary>
    /// Declared with new, so it hides the base ViewModel member; callers get this typed version
    /// only when they hold a StoreActivationKeyDialogView reference.
    /// </summary>
    public new StoreActivationKeyDialogViewModel ViewModel
    {
        // This cast returns null when DataContext is null and throws InvalidCastException when it
        // holds another type.
        get => (StoreActivationKeyDialogViewModel)DataContext;
    }
}
