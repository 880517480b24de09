/*
 * Editor page whose data context is read back, typed as the passcode settings view model.
 */
using Snap.Core.ViewModels.Editor.SystemSettings;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.SystemSettings;

public sealed partial class SystemSettingsPasscodeView : EditorPage
{
    public SystemSettingsPasscodeView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Cast runs on each read: null DataContext gives null, another type throws
    /// InvalidCastException.
    /// </summary>
    public SystemSettingsPasscodeViewModel ViewModel =>
        (SystemSettingsPasscodeViewModel)DataContext;
}
