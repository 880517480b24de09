/*
 * Sizes and places one image control on a page canvas so that it fills a given printable
 * rectangle, and sets the image it shows. The rectangle and the image source are set separately,
 * in either order.
 */
using Windows.Foundation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Snap.Windows.WinUI.Common.Printing;

/// <summary>
///     A class that represents an example printable page with an image
/// </summary>
public sealed partial class PrintablePageWithImage
{
    public PrintablePageWithImage()
    {
        InitializeComponent();
    }

    public void SetPrintableAreaRect(Rect printableArea)
    {
        ImageControl.Width = printableArea.Width;
        ImageControl.Height = printableArea.Height;

        Canvas.SetLeft(ImageControl, printableArea.Left);
        Canvas.SetTop(ImageControl, printableArea.Top);
    }

    public void SetImageSource(ImageSource imageSource)
    {
        ImageControl.Source = imageSource;
    }
}
