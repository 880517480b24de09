/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using Microsoft.UI.Xaml.Controls;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload;

public sealed partial class VoicePickerFilterChipStrip : UserControl
{
    public VoicePickerFilterChipStrip()
    {
        InitializeComponent();
    }
}
