using System;
using Microsoft.UI.Xaml.Controls;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload;

/// <summary>
/// Resizes <see cref="ItemsWrapGrid"/> cards so that the columns fill the available width.
/// </summary>
internal static class VoicePickerLayout
{
    private const double MinCardWidth = 440;
    private const double PanelPadding = 2;

    public static void SetResponsiveItemWidth(ListView listView, double availableWidth)
    {
        if (listView?.ItemsPanelRoot is not ItemsWrapGrid wrapGrid || availableWidth <= 0)
        {
            return;
        }

        // Each column gets at least MinCardWidth. A width of 1000 gives 2 columns of 498, and a
        // width of 300 still gives one column of 298.
        var columns = Math.Max(1, Math.Floor(availableWidth / MinCardWidth));
        wrapGrid.ItemWidth = Math.Max(0, (availableWidth / columns) - PanelPadding);
    }
}
