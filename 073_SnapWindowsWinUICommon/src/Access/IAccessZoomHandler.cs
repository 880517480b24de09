/*
 * Contract DoAccessHighlight uses to check whether a visual can zoom, and to start or cancel that
 * zoom.
 */
using Microsoft.UI.Composition;
using Windows.UI;

namespace Snap.Windows.WinUI.Common.Access;

public interface IAccessZoomHandler
{
    bool CanAccessZoom(Visual visual);
    void StartZoom(Visual visual, Color? bgColor);
    void CancelZoom(Visual visual);
}
