/*
 * Extension methods that host a composition container under a XAML element and treat a Visual's
 * Offset and Size as one frame rectangle. SetFrame and GetFrame round-trip a BritezaRect,
 * BringToTop reorders a visual within its parent, and HitTest checks a point against the frame.
 */
using System.Numerics;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml.Hosting;
using Briteza.DataStructures;
using Visual = Microsoft.UI.Composition.Visual;
using UIElement = Microsoft.UI.Xaml.UIElement;

namespace Snap.Windows.WinUI.Common.Common;

public static class VisualExtensions
{
    public static ContainerVisual AttachVisual(this UIElement element)
    {
        var elementVisual = ElementCompositionPreview.GetElementVisual(element);
        var containerVisual = elementVisual.Compositor.CreateContainerVisual();
        // The new container becomes the element's child visual; callers add their own visuals to
        // the returned container.
        ElementCompositionPreview.SetElementChildVisual(element, containerVisual);
        return containerVisual;
    }

    public static void SetFrame(this Visual visual, BritezaRect frame)
    {
        if (visual == null)
            return;
        visual.Offset = new Vector3(frame.Left, frame.Top, 0);
        visual.Size = new Vector2(frame.Width, frame.Height);
        // Putting CenterPoint at the middle makes Scale animations, such as the search pulse, grow
        // around the center.
        visual.CenterPoint = new Vector3(frame.Width * 0.5f, frame.Height * 0.5f, 0);
    }

    public static BritezaRect GetFrame(this Visual visual)
    {
        if (visual == null)
            return BritezaRect.Empty;
        var offset = visual.Offset;
        var size = visual.Size;
        return new BritezaRect(offset.X, offset.Y, size.X, size.Y);
    }

    public static void BringToTop(this Visual visual)
    {
        var parent = visual?.Parent;
        if (parent == null)
            return;
        parent.Children.Remove(visual);
        parent.Children.InsertAtTop(visual);
    }

    public static bool HitTest(this Visual visual, global::Windows.Foundation.Point position)
    {
        var offset = visual.Offset;
        var size = visual.Size;

        // Bounds are half-open, in the parent's coordinates, and ignore Scale: with offset 10,10
        // and size 20,20, x = 29.9 hits but x = 30 does not.
        if (position.X >= offset.X && position.X < offset.X + size.X
                                   && position.Y >= offset.Y && position.Y < offset.Y + size.Y)
            return true;

        return false;
    }
}
