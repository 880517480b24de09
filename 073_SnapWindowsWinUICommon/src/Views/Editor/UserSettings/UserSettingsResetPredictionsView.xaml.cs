using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.UserSettings;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings;

public sealed partial class UserSettingsResetPredictionsView : EditorPage
{
    public UserSettingsResetPredictionsView()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// The cast throws if DataContext holds another type.
    /// </summary>
    public UserSettingsResetPredictionsViewModel ViewModel => (UserSettingsResetPredictionsViewModel) DataContext;

    void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only the first added item is cleared, and only when it is a ListViewItem container;
        // bound data objects stay selected.
        if (e.AddedItems?.FirstOrDefault() is ListViewItem selectedItem)
        {
            // Deselect the item.  We don't want to keep something selected as a disabled button
            // that you cannot unselect by clicking it again.
            selectedItem.IsSelected = false;
        }
    }
}
