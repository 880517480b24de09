namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings;

using Snap.Core.ViewModels.DataTracking;
using Snap.Windows.WinUI.Common.Views.Common;

/// <summary>
/// Page with the options to reset tracked usage data.
/// </summary>
public sealed partial class UserSettingsDataTrackingResetOptionsView : EditorPage
{
    /// <summary>
    /// Default constructor.
    /// </summary>
    public UserSettingsDataTrackingResetOptionsView()
    {
        // Loads the XAML and its x:Bind bindings, which read ViewModel; a DataContext of any other
        // type makes that cast throw.
        this.InitializeComponent();
    }

    /// <summary>
    /// Gets the view model.
    /// </summary>
    public DataTrackingResetOptionsViewModel ViewModel => (DataTrackingResetOptionsViewModel)DataContext;
}
