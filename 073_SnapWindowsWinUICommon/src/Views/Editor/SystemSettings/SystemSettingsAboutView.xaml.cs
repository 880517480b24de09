/*
 * Runs a hidden command when the user presses the page's top-right corner, inside 200 pixels of
 * the right edge and above the header's bottom. The handler is attached in the constructor and
 * detached in Dispose.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Snap.Core.ViewModels.Editor.SystemSettings;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.SystemSettings;

public sealed partial class SystemSettingsAboutView : EditorPage
{
    public SystemSettingsAboutView()
    {
        InitializeComponent();

        PointerPressed += OnPointerPressed;
    }

    /// <summary>
    /// The cast throws if DataContext holds another type.
    /// </summary>
    public SystemSettingsAboutViewModel ViewModel => (SystemSettingsAboutViewModel)DataContext;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            PointerPressed -= OnPointerPressed;
        }
        base.Dispose(disposing);
    }

    private void OnPointerPressed(object? sender, PointerRoutedEventArgs e)
    {
        // The position is relative to this page, so it can be compared with ActualWidth.
        var point = e.GetCurrentPoint(this);

        // I tap i det øverste højre hjørne trigges den skjulte Poweruser funktion.
        if (point.Position.X > ActualWidth - 200)   // Højre hjørne
        {
            // For example, on an 800-pixel-wide page, a press at X 650 that lies within the
            // header's height runs the command.
            if (point.Position.Y < this.TopSectionHeader.ActualHeight) // Øverste del
            {
                ViewModel.PowerUserPressedCommand?.Execute();
            }
        }
    }
}
