/*
 * Renders access-method feedback on WinUI composition visuals. DoAccessHighlight restyles a
 * highlight shape visual, owned by the caller, inside a target's visual tree to match the
 * highlight type and state, and can pass zoom to an IAccessZoomHandler. The other helpers create,
 * animate and destroy sharpen overlays. These are small containers placed above a parent, and
 * their shape-visual children are reused on every Sharpen or SelectionSharpen call. The create
 * methods must run first, because the sharpen routines fetch children by position and never add
 * child visuals. While a fill highlight forces the target tree opaque, the tree's earlier opacity
 * is kept in its property set under "Opacity" and put back when the highlight turns off.
 */
using System;
using System.Linq;
using System.Numerics;
using Windows.UI;
using Microsoft.UI.Composition;
using Snap.Core;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.Access;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Access;

/// <summary>
/// Has no fields: all state lives on the visuals passed in, so the same helpers serve any number of
/// targets.
/// </summary>
public static class AccessHighlightHelper
{
    /// <summary>
    /// Rebuilds the whole highlight on each call: the visual is reset, then styled for the current
    /// type and state, so repeated calls with the same input give the same result. zoomHandler may
    /// be null, which just turns zoom off.
    /// </summary>
    public static void DoAccessHighlight(
        SnapHighlightInfo highlight, 
        IAccessZoomHandler zoomHandler, 
        CompositionShapeVisual highlightVisual, 
        ContainerVisual visualTree, 
        AccessHighlightStyle style)
    {
        // Type and State must both be set; either one at None takes the early exit that hides the
        // highlight.
        bool accessActive = (highlight.Type != AccessMethodHighlightType.None && highlight.State != HighlightState.None);
        // A null handler yields false through the null-conditional, so zoomHandler is non-null
        // wherever zoomEnabled is true.
        bool zoomEnabled = highlight.ZoomEnabled && (zoomHandler?.CanAccessZoom(visualTree) ?? false);
        // Parent-background zoom is requested only when zoom is enabled and the options also carry
        // this flag.
        bool zoomTargetParentBackground = zoomEnabled && highlight.Options.HasFlag(HighlightOptions.ZoomTargetParentBackground);

        // Makes the highlight the topmost child of the target tree, or brings it to the top if it
        // is already parented, so it draws above the target's content. It starts hidden and is
        // shown only after a style has been applied.
        void enableAccessVisual()
        {
            highlightVisual.Visual.IsVisible = false;
            if (highlightVisual.Visual.Parent == null)
            {
                visualTree.Children.InsertAtTop(highlightVisual.Visual);
            }
            else
            {
                highlightVisual.Visual.BringToTop();
            }
        }

        // Returns the highlight to a neutral state: hidden, no border, clear colors, square
        // corners, and invert, outline and overlay all off.
        void resetAccessVisual()
        {
            if (highlightVisual == null) return;
            highlightVisual.Visual.IsVisible = false;
            highlightVisual.Shape.StrokeBrush.StopAnimation("Color"); // animation could suddenly replace the color on the old brush while we're changing it for the next animation
            highlightVisual.Shape.FillBrush.StopAnimation("Color");   // animation could suddenly replace the color on the old brush while we're changing it for the next animation
            highlightVisual.BorderWidth = 0;
            highlightVisual.BorderColor = BritezaColors.Clear;
            highlightVisual.BackgroundColor = BritezaColors.Clear;
            highlightVisual.CornerRadius = 0;
            highlightVisual.Invert(false);
            highlightVisual.Outline(false);
            highlightVisual.Overlay(false);
        }

        // if discoverable highlight is set to off, disable access visuals
        if (!accessActive)
        {
            resetAccessVisual();

            // In case we have left a dandling zoom animation that wasn't polartimed, cancel it and restore proper opacity
            if (visualTree.Properties.TryGetScalar("Opacity", out var val) == CompositionGetValueStatus.Succeeded && val >= 0)
            {
                // -1 marks the slot as empty, so a later call with nothing saved skips this
                // restore. A saved value of 0 or more is the tree's opacity from before a fill
                // highlight forced it to 1.
                visualTree.Properties.InsertScalar("Opacity", -1);
                visualTree.Opacity = val; // delayed cancel will kick in after the resetAccessVisual and should not screw with settings now
            }

            if (zoomEnabled && zoomHandler != null)
            {
                zoomHandler.CancelZoom(visualTree);
            }
            
            return;
        }

        // The visual is attached and raised first, then reset, so it stays hidden until one of the
        // branches below shows it.
        enableAccessVisual();

        resetAccessVisual();

        highlightVisual.CornerRadius = style.TargetCornerRadius;
        highlightVisual.BorderColor = style.TargetBorderColor;
        highlightVisual.BorderWidth = style.TargetBorderThickness;

        // Scales the style's base outline thickness by the highlight's thickness setting; both
        // outline branches below use the result.
        float outlineThickness = AccessMethodHelper.ScaleOutlineThickness(style.OutlineThickness, highlight.Thickness);

        // fill the target, or outline it
        if (highlight.Type == AccessMethodHighlightType.Fill)
        {
            switch (highlight.State)
            {
                // invert it if dwell or scanning
                case HighlightState.Preactivation:
                // In these states the target tree is forced fully opaque while the highlight
                // inverts it. Its previous opacity is saved under "Opacity" only when it differs
                // from 1, and the inactive path restores it.
                case HighlightState.Action:
                    if (visualTree.Opacity != 1)
                    {
                        visualTree.Properties.InsertScalar("Opacity", visualTree.Opacity);
                        visualTree.Opacity = 1;
                    }
                    highlightVisual.Invert(true);
                    break;

                // selection or manual activation
                default:

                    // The outline color comes from the target's fill, or from the parent's fill
                    // when the target fill is null or fully transparent. Example: a fill of (10,
                    // 20, 30, alpha 255) gives an outline of (245, 235, 225, 255); alpha is kept,
                    // not inverted.
                    BritezaColor hilite = style.TargetFillColor == null || style.TargetFillColor.A == 0
                        ? style.TargetParentFillColor
                        : style.TargetFillColor;

                    // Calculate the inverted color
                    BritezaColor mask = new(255 - hilite.R, 255 - hilite.G, 255 - hilite.B, hilite.A);

                    highlightVisual.Outline(true, outlineThickness, mask);
                    break;
            }

            // Fill is shown in every state. The color branch below needs a non-null highlight
            // color, so with a null color and a non-Fill type the highlight stays hidden.
            highlightVisual.Visual.IsVisible = true;
        }
        else if (highlight.Color != null)
        {

            // Color the target
            if (highlight.Type == AccessMethodHighlightType.Outline)
            {
                highlightVisual.Outline(true, outlineThickness, highlight.Color);
            }
            else
            {
                // Any type other than Fill or Outline that reaches here with a color is drawn as
                // an overlay in that color.
                highlightVisual.Overlay(true, highlight.Color);
            }

            highlightVisual.Visual.IsVisible = true;
        }

        // show zoom shape
        if (zoomTargetParentBackground)
        {
            // highlight.Options are set, but nothing else. zoom needs to know that it should highlight its own background

            Nullable<Color> zoomBackground = null;

            // Color the target
            if (style.TargetFillColor == null || style.TargetFillColor.A == 0)
            {
                // Only a target with no usable fill of its own passes the parent's fill as the
                // zoom background; otherwise null is passed.
                zoomBackground = style.TargetParentFillColor.ToWColor();
            }

            // Runs after the highlight is styled. This method starts zoom only for the
            // parent-background option, not for zoomEnabled alone.
            zoomHandler?.StartZoom(visualTree, zoomBackground);
        }
    }

    /// <summary>
    /// Builds the container Sharpen uses: hidden, with two shape-visual children, the second
    /// inserted above the first. The sharpen routines read them with FirstOrDefault and
    /// LastOrDefault, so this count and order must be kept. A null parent returns null, and every
    /// sharpen method treats null as a no-op.
    /// </summary>
    public static ContainerVisual CreateSharpenVisual(ContainerVisual parent)
    {
        if (parent == null) return null;

        var visual = parent.Compositor.CreateContainerVisual();
        visual.IsVisible = false;

        visual.Children.InsertAtTop(visual.Compositor.CreateShapeVisual());
        visual.Children.InsertAtTop(visual.Compositor.CreateShapeVisual());

        parent.Children.InsertAtTop(visual);

        return visual;
    }

    /// <summary>
    /// Detaches the container from its parent before disposing it, so the parent's child list holds
    /// no disposed visual; null is ignored.
    /// </summary>
    public static void DestroySharpen(ContainerVisual sharpenVisual)
    {
        if (sharpenVisual == null) return;
        if (sharpenVisual.Parent != null)
        {
            sharpenVisual.Parent.Children.Remove(sharpenVisual);
        }
        sharpenVisual.Dispose();
    }

    /// <summary>
    /// Same pattern as CreateSharpenVisual but with a single child, created visible, for
    /// SelectionSharpen, which reads only the first child.
    /// </summary>
    public static ContainerVisual CreateSelectionSharpenVisual(ContainerVisual parent)
    {
        if (parent == null) return null;

        var visual = parent.Compositor.CreateContainerVisual();
        visual.IsVisible = true;
        visual.Children.InsertAtTop(visual.Compositor.CreateShapeVisual());
        parent.Children.InsertAtTop(visual);

        return visual;
    }
    public static void DestroySelectionSharpen(ContainerVisual selectionSharpenVisual)
    {
        if (selectionSharpenVisual == null) return;

        if (selectionSharpenVisual.Parent != null)
        {
            selectionSharpenVisual.Parent.Children.Remove(selectionSharpenVisual);
        }
        selectionSharpenVisual.Dispose();
    }

    #region Sharpen

    /// <summary>
    /// Chooses a routine by sharpen type; the three animated styles center their dot on
    /// sharpenBounds. A type matching none of the four branches leaves the visual untouched.
    /// </summary>
    public static void Sharpen(ContainerVisual sharpenVisual, AccessMethodSharpen sharpen, BritezaRect sharpenBounds, Color color)
    {
        if (sharpenVisual == null) return;

        if (sharpen.Type == SharpenType.Clock)
        {
            PerformClockSharpen(sharpenVisual, sharpen.Timing, sharpen.FeedbackRadius, sharpenBounds, color);
        }
        else if (sharpen.Type == SharpenType.ShrinkingDot)
        {
            PerformShrinkingDotSharpen(sharpenVisual, sharpen.Timing, sharpen.FeedbackRadius, sharpenBounds, color);
        }
        else if (sharpen.Type == SharpenType.PulsatingDot)
        {
            PerformPulsatingDotSharpen(sharpenVisual, sharpen.FeedbackRadius, sharpenBounds, color);
        }
        else if (sharpen.Type == SharpenType.None)
        {
            // None only hides the container; child shapes and running animations are left as they
            // are.
            HideSharpen(sharpenVisual);
        }
    }

    /// <summary>
    /// Draws a dashed, rounded outline just inside bounds and flashes it once. Each call replaces
    /// the shape on the first child and stops its opacity animation, so repeated calls restart the
    /// flash instead of stacking.
    /// </summary>
    public static void SelectionSharpen(ContainerVisual sharpenVisual, BritezaRect bounds, float cornerRadius, float outlineThickness, Color color)
    {
        if (sharpenVisual == null) return;

        // The thickness is scaled as for a Medium highlight, whatever thickness the main highlight
        // uses.
        float lineWidth = AccessMethodHelper.ScaleOutlineThickness(outlineThickness, AccessMethodHighlightThickness.Medium);
        float halfLineWidth = lineWidth / 2f;
        // Shrinks the corner radius for the inset outline; a radius of 10 becomes 10 - 2.93 =
        // 7.07.
        float selectionCornerRadius = cornerRadius - cornerRadius * 0.293f; // inner corner radii get smaller here, see: https://en.wikipedia.org/wiki/Circular_arc#Radius

        var roundedRect = sharpenVisual.Compositor.CreateRoundedRectangleGeometry();
        // Insetting by half the line width and shrinking the size by the full width keeps the
        // stroke, which straddles the geometry edge, inside bounds. Example: 100 by 40 bounds with
        // a 4-pixel line give a 96 by 36 rectangle at offset (2, 2).
        roundedRect.Offset = new(halfLineWidth, halfLineWidth);
        roundedRect.Size = new(bounds.Size.Width - lineWidth, bounds.Size.Height - lineWidth);
        roundedRect.CornerRadius = new(selectionCornerRadius, selectionCornerRadius);

        sharpenVisual.SetFrame(new BritezaRect(bounds.Left, bounds.Top, bounds.Width, bounds.Height)); // the additional halfLineWidth Offset is only beneficial for Targets with rounded corners and no border
                                                                                     
        CompositionSpriteShape spriteShape = sharpenVisual.Compositor.CreateSpriteShape(roundedRect);
        // A fully transparent input color stays invisible; any other alpha is replaced with 200.
        byte alpha = color.A == 0 ? (byte)0 : (byte)200;
        spriteShape.StrokeBrush = sharpenVisual.Compositor.CreateColorBrush(Color.FromArgb(alpha, color.R, color.G, color.B));
        spriteShape.StrokeDashCap = CompositionStrokeCap.Round;
        spriteShape.StrokeStartCap = CompositionStrokeCap.Round;
        spriteShape.StrokeEndCap = CompositionStrokeCap.Round;
        spriteShape.StrokeThickness = lineWidth;
        spriteShape.StrokeDashArray.Add(lineWidth * 4);

        var shapeVisual = sharpenVisual.Children.FirstOrDefault() as ShapeVisual;
        shapeVisual.SetFrame(new BritezaRect(0, 0, bounds.Width, bounds.Height));
        shapeVisual.StopAnimation("Opacity"); // stop existing animation in case sharpen is called multiple times
        shapeVisual.Shapes.Clear();
        shapeVisual.Shapes.Add(spriteShape);
        shapeVisual.IsVisible = true;
        var fadeOut = sharpenVisual.Compositor.CreateScalarKeyFrameAnimation();
        fadeOut.Duration = TimeSpan.FromMilliseconds(350);
        // Over 350 ms the opacity rises from 0 to 1 during the first 315 ms, then drops back to 0
        // in the last 35 ms. With one iteration the outline ends invisible but stays in the tree.
        fadeOut.InsertExpressionKeyFrame(0, "0.0");
        fadeOut.InsertExpressionKeyFrame(0.9f, "1.0"); // display full opacity until 90%
        fadeOut.InsertExpressionKeyFrame(1f, "0.0");
        fadeOut.IterationBehavior = AnimationIterationBehavior.Count;
        fadeOut.IterationCount = 1;
        fadeOut.Direction = AnimationDirection.Normal;
        shapeVisual.StartAnimation("Opacity", fadeOut);
    }

    /// <summary>
    /// Shows a countdown as two stacked dots that shrink together, using both children made by
    /// CreateSharpenVisual. The top (last) child is opaque and shrinks to nothing. The one below is
    /// half-transparent and shrinks only to 90%, so as time runs out a half-transparent disc shows
    /// around a shrinking opaque core.
    /// </summary>
    static void PerformShrinkingDotSharpen(ContainerVisual sharpenVisual, HighlightTiming timing, double feedbackRadius, BritezaRect bounds, Color color)
    {
        if (sharpenVisual == null) return;

        // calculate radius for sharpen visual
        float radius = Math.Min((float)Math.Min(bounds.Width, bounds.Height), (float)feedbackRadius * 2f / 1f);
        float halfRadius = radius / 2.0f;


        // create 2 dots at the same radius, but with different dot opacity
        // first element will be the outer dot with lower opacity, representing much time is left
        // second will be the inner dot with high opacity, which is there at all times (but blocked by first shape until radius of the first shape becomes too small)
        var geometry = sharpenVisual.Compositor.CreateEllipseGeometry();
        geometry.Center = new(halfRadius, halfRadius);
        geometry.Radius = new(halfRadius, halfRadius);

        var geometry2 = sharpenVisual.Compositor.CreateEllipseGeometry();
        geometry2.Center = new(halfRadius, halfRadius);
        geometry2.Radius = new(halfRadius, halfRadius);

        // Center dot on target
        float left = bounds.Left + bounds.Width / 2.0f;
        float top = bounds.Top + bounds.Height / 2.0f;

        // The value named radius is the dot's diameter. Example: bounds of 100 by 60 and a
        // feedback radius of 20 give min(60, 40) = 40, so the container is a 40 by 40 square
        // centered on the target, and both child frames fill it.
        sharpenVisual.SetFrame(new BritezaRect(left - halfRadius, top - halfRadius, radius, radius));

        CompositionSpriteShape spriteShape;
        ShapeVisual shapeVisual;
        
        {
            spriteShape = sharpenVisual.Compositor.CreateSpriteShape(geometry);
            byte alpha = color.A == 0 ? (byte)0 : (byte)127; // opacity of 0.5
            spriteShape.FillBrush = sharpenVisual.Compositor.CreateColorBrush(Color.FromArgb(alpha, color.R, color.G, color.B));
            
            shapeVisual = sharpenVisual.Children.FirstOrDefault() as ShapeVisual;
            shapeVisual.SetFrame(new BritezaRect(0, 0, radius, radius));
            shapeVisual.Shapes.Clear();
            shapeVisual.Shapes.Add(spriteShape);
            shapeVisual.IsVisible = true;
        }


        {
            spriteShape = sharpenVisual.Compositor.CreateSpriteShape(geometry2);
            byte alpha = color.A == 0 ? (byte)0 : (byte)255;
            spriteShape.FillBrush = sharpenVisual.Compositor.CreateColorBrush(Color.FromArgb(alpha, color.R, color.G, color.B));

            shapeVisual = sharpenVisual.Children.LastOrDefault() as ShapeVisual;
            shapeVisual.SetFrame(new BritezaRect(0, 0, radius, radius));
            shapeVisual.Shapes.Clear();
            shapeVisual.Shapes.Add(spriteShape);
            shapeVisual.IsVisible = true; // block outer shape using the inner one
        }

        sharpenVisual.IsVisible = true;

        // animate inner and outer dots (outer will run at full duration and always be visible, inner will be blocked by outer until it reaches selection)
        var animation = sharpenVisual.Compositor.CreateVector3KeyFrameAnimation();
        // The animation lasts for the time left, with a 1 ms floor so a zero or negative TimeLeft
        // still gives a valid duration.
        animation.Duration = TimeSpan.FromMilliseconds(Math.Max(1f, (float)timing.TimeLeft));
        // The starting scale reflects time already spent. Example: TimeLeft 600 of TotalTime 1000
        // starts the top dot at 0.6 and shrinks it to 0 over 600 ms.
        float ratio = (float)timing.TimeLeft / timing.TotalTime;
        Vector3 start = new(ratio, ratio, 1f);
        Vector3 end = new(0f, 0f, 1f);
        animation.InsertKeyFrame(0, start);
        animation.InsertKeyFrame(1, end, sharpenVisual.Compositor.CreateLinearEasingFunction());
        animation.IterationBehavior = AnimationIterationBehavior.Count;
        animation.IterationCount = 1;
        animation.Direction = AnimationDirection.Normal;
        var animation2 = sharpenVisual.Compositor.CreateVector3KeyFrameAnimation();
        animation2.Duration = TimeSpan.FromMilliseconds(Math.Max(1f, (float)timing.TimeLeft));
        // Maps the same progress into the range 0.9 to 1; with 600 of 1000 the lower dot starts at
        // 0.96 and ends at 0.9.
        ratio = 0.9f + ((float)timing.TimeLeft / timing.TotalTime) * 0.1f;
        start = new(ratio, ratio, 1f);
        end = new(0.9f, 0.9f, 1f);
        animation2.InsertKeyFrame(0, start);
        animation2.InsertKeyFrame(1, end, sharpenVisual.Compositor.CreateLinearEasingFunction());
        animation2.IterationBehavior = AnimationIterationBehavior.Count;
        animation2.IterationCount = 1;
        animation2.Direction = AnimationDirection.Normal;

        shapeVisual.StartAnimation("Scale", animation); // slightly bigger inner to outer dot
        // shapeVisual still holds the last child from the second block, so the first child is
        // fetched again for the lower dot's animation.
        var v1 = sharpenVisual.Children.FirstOrDefault() as ShapeVisual;
        v1.StartAnimation("Scale", animation2); // slightly smaller inner to outer dot
    }

    /// <summary>
    /// Pulsing variant: only the first child is used. The second is hidden, because a container
    /// last used for the shrinking dot may still show it.
    /// </summary>
    static void PerformPulsatingDotSharpen(ContainerVisual sharpenVisual, double feedbackRadius, BritezaRect bounds, Color color)
    {
        if (sharpenVisual == null) return;

        float radius = Math.Min((float)Math.Min(bounds.Width, bounds.Height), (float)(feedbackRadius * 2 / 1));
        float halfRadius = radius / 2.0f;
        var geometry = sharpenVisual.Compositor.CreateEllipseGeometry();
        geometry.Center = new(halfRadius, halfRadius);
        geometry.Radius = new(halfRadius, halfRadius);

        float left = bounds.Left + bounds.Width / 2.0f;
        float top = bounds.Top + bounds.Height / 2.0f;

        sharpenVisual.SetFrame(new BritezaRect(left - halfRadius, top - halfRadius, radius, radius));

        CompositionSpriteShape spriteShape = sharpenVisual.Compositor.CreateSpriteShape(geometry);
        byte alpha = color.A == 0 ? (byte)0 : (byte)127; // opacity of 0.5
        spriteShape.FillBrush = sharpenVisual.Compositor.CreateColorBrush(Color.FromArgb(alpha, color.R, color.G, color.B));

        var shapeVisual = sharpenVisual.Children.FirstOrDefault() as ShapeVisual;
        shapeVisual.SetFrame(new BritezaRect(0, 0, radius, radius));
        shapeVisual.Shapes.Clear();
        shapeVisual.Shapes.Add(spriteShape);
        shapeVisual.IsVisible = true;

        var secondVisual = sharpenVisual.Children.LastOrDefault() as ShapeVisual;
        secondVisual.IsVisible = false;

        sharpenVisual.IsVisible = true;

        var animation = sharpenVisual.Compositor.CreateVector3KeyFrameAnimation();
        // With Alternate and Forever the dot shrinks from full size to half over 1.3 s, grows back
        // over the next 1.3 s, and keeps cycling with no end of its own.
        animation.Duration = TimeSpan.FromMilliseconds(1300);
        Vector3 start = new(1f, 1f, 1f);
        Vector3 end = new(0.5f, 0.5f, 1f);
        animation.InsertKeyFrame(0, start, sharpenVisual.Compositor.CreateLinearEasingFunction());
        animation.InsertKeyFrame(1, end, sharpenVisual.Compositor.CreateLinearEasingFunction());
        animation.IterationBehavior = AnimationIterationBehavior.Forever;
        animation.Direction = AnimationDirection.Alternate;

        shapeVisual.StartAnimation("Scale", animation);
    }

    /// <summary>
    /// Pie-style countdown: a trimmed circle stroke sweeps from the elapsed fraction to a full
    /// circle over the time left. It uses the first child only and hides the second.
    /// </summary>
    static void PerformClockSharpen(ContainerVisual sharpenVisual, HighlightTiming timing, double feedbackRadius, BritezaRect bounds, Color color)
    {
        if (sharpenVisual == null) return;

        float start = 0;
        if (timing.TotalTime > 0)
        {
            // Elapsed fraction; a TotalTime of 0 or less leaves it at 0 and skips the division.
            // Example: TotalTime 1000 and TimeLeft 250 give 0.75, so three quarters are drawn at
            // once and the rest fills in over 250 ms.
            start = ((float)(timing.TotalTime - timing.TimeLeft) / timing.TotalTime);
        }

        float radius = Math.Min((float)Math.Min(bounds.Width, bounds.Height), (float)feedbackRadius * 2f / 1f);
        float halfRadius = radius / 2.0f;

        var path = sharpenVisual.Compositor.CreateEllipseGeometry();
        path.Center = new(halfRadius, halfRadius);
        path.Radius = new(halfRadius, halfRadius);
        (path as CompositionGeometry).TrimEnd = Math.Clamp(start, 0f, 1f);
        
        var clip = sharpenVisual.Compositor.CreateEllipseGeometry();
        clip.Center = new(halfRadius, halfRadius);
        clip.Radius = new(halfRadius, halfRadius);
        
        // Center dot on target
        float left = bounds.Left + bounds.Width / 2.0f;
        float top = bounds.Top + bounds.Height / 2.0f;

        sharpenVisual.SetFrame(new BritezaRect(left - halfRadius, top - halfRadius, radius, radius));

        // Create geometry brush
        var geom2 = sharpenVisual.Compositor.CreateSpriteShape(path);
        byte alpha = color.A == 0 ? (byte)0 : (byte)127; // opacity of 0.5
        geom2.StrokeBrush = sharpenVisual.Compositor.CreateColorBrush(Color.FromArgb(alpha, color.R, color.G, color.B));
        // The stroke is centered on the circle of radius halfRadius and is almost a full diameter
        // wide, so it spans from about the center to well past the rim. The clip set below cuts
        // off the outer part and leaves a filled wedge.
        geom2.StrokeThickness = Math.Max(0f, radius - 0.5f); // line fills entire internal full remaining time time

        var shapeVisual = sharpenVisual.Children.FirstOrDefault() as ShapeVisual;
        shapeVisual.SetFrame(new BritezaRect(0, 0, radius, radius));
        shapeVisual.Shapes.Clear();
        shapeVisual.Shapes.Add(geom2);
        shapeVisual.Clip = sharpenVisual.Compositor.CreateGeometricClip(clip);
        shapeVisual.IsVisible = true;

        var secondVisual = sharpenVisual.Children.LastOrDefault() as ShapeVisual;
        secondVisual.IsVisible = false;

        sharpenVisual.IsVisible = true;

        var animation = sharpenVisual.Compositor.CreateScalarKeyFrameAnimation();
        
        animation.Target = "Geometry.TrimEnd";
        // Same 1 ms floor as the shrinking dot; animating from start to 1 continues the sweep from
        // the static TrimEnd set above.
        animation.Duration = TimeSpan.FromMilliseconds(Math.Max(1f, (float)timing.TimeLeft));
        animation.InsertKeyFrame(0, start);
        animation.InsertKeyFrame(1, 1f, sharpenVisual.Compositor.CreateLinearEasingFunction());

        animation.IterationBehavior = AnimationIterationBehavior.Count;
        animation.IterationCount = 1;
        animation.Direction = AnimationDirection.Normal;

        path.StartAnimation("TrimEnd", animation);
    }

    private static void HideSharpen(ContainerVisual sharpenVisual)
    {
        if (sharpenVisual == null) return;
        sharpenVisual.IsVisible = false;
    }

    #endregion Sharpen
}
