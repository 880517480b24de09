using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

/// <summary>
///     Dialog that lets the user pick a page and, when copying, enter a name for the copy.
/// </summary>
// https://learn.microsoft.com/en-us/windows/apps/design/controls/dialogs-and-flyouts/dialogs
public sealed partial class PagePickerDialogView : SnapDialog
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="PagePickerDialogView" /> class.
    /// </summary>
    /// <param name="viewModel">The page picker dialog view model.</param>
    public PagePickerDialogView(PagePickerDialogViewModel viewModel) : base("SnapContentDialogStyle")
    {
        // Creates the named elements, including PagePickerView, so it runs before anything below
        // uses them.
        InitializeComponent();

        DataContextHandler.DataContext = viewModel;
    }

    /// <summary>
    /// The cast throws if DataContext holds another type; a null DataContext gives null.
    /// </summary>
    public PagePickerDialogViewModel ViewModel => (PagePickerDialogViewModel)DataContext;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Nulling the field makes a second Dispose call skip the view instead of disposing it
            // twice.
            PagePickerView?.Dispose();
            PagePickerView = null;
        }
        base.Dispose(disposing);
    }
}
