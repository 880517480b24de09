using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.GuidedWalkthrough;

/// <summary>
/// Helper class for GuidedWalkthroughOverlayView
/// </summary>
public static class GuidedWalkthroughOverlayHelper
{
    /// <summary>
    /// Anchor point inset. Offsets the anchor points to give some padding in all directions
    /// </summary>
    public static readonly float InfoBoxAnchorInset = 5;

    /// <summary>
    /// Target anchor point inset. Offsets the anchor points to give some padding in all directions
    /// </summary>
    public static readonly float TargetAnchorInset = -20;

    /// <summary>
    /// Arrow thickness in pixels
    /// </summary>
    public static readonly float ArrowThickness = 6;

    /// <summary>
    /// Percentage of the length of th arrow line the tail of the arrow tip will take up
    /// </summary>
    public static readonly float ArrowTailLengthPct = 0.3f;

    /// <summary>
    /// Maximum length of the arrow tail in pixels
    /// </summary>
    public static readonly float ArrowTailLengthMax = 30;

    /// <summary>
    /// Angle in radians of the arrow tail
    /// </summary>
    public static readonly float ArrowTailAngle = 0.5236f;

    /// <summary>
    /// Gets the position of the top left point of the InfoBox
    /// </summary>
    /// <param name="containerRect">Container rectangle</param>
    /// <param name="targetRect">Target rectangle</param>
    /// <param name="infoW">Width of the InfoBox</param>
    /// <param name="infoH">Height of the InfoBox</param>
    /// <returns>New BritezaPoint of the info box</returns>
    public static BritezaPoint GetInfoBoxPos(BritezaRect containerRect, BritezaRect targetRect, double infoW, double infoH)
    {
        // Start by just putting it smack dab in the middle of the content area, which will be overridden if it won't fit there
        var result = new MutableTuple<float, float>
        {
            Item1 = containerRect.Left + ((containerRect.Width - (float)infoW) / 2),
            Item2 = containerRect.Top + ((containerRect.Height - (float)infoH) / 2)
        };

        // RelativePositionOf returns where its second argument lies relative to its first. So
        // relPos says on which side of the target the container lies; RightOf means the container
        // starts at or past the target's right edge.
        var relPos = GuidedWalkthroughOverlayHelper.RelativePositionOf(targetRect, containerRect);

        // GetTargetAnchorPoint yields (0,0) for Overlapped. That case skips both branches below,
        // so the box stays centred and this point is unused.
        var targetAnchorPoint = GetTargetAnchorPoint(targetRect, relPos);

        // The 75 px offsets below keep the box off the container edge nearest the target. The
        // other axis then follows the target anchor.
        if (relPos == RelativePosition.RightOf || relPos == RelativePosition.LeftOf)
        {
            if (relPos == RelativePosition.RightOf)
            {
                // Place it just inside of the container on the left edge
                result.Item1 = containerRect.Left + 75;
            }
            else
            {
                // Place it just inside of the container on the right edge
                result.Item1 = containerRect.Right - (float)infoW - 75;
            }

            // The desired viewpoint of the info box based on the target view anchor point
            double infoDesiredVert = targetAnchorPoint.Y - InfoBoxAnchorInset + 50;

            // If the calculated view doesn't fit in the content view
            if (infoDesiredVert < containerRect.Top || infoDesiredVert + infoH > containerRect.Bottom)
            {
                // Flop over the info box so it's displayed above the target anchor point instead of below it
                // Subtract 50 more for next to the target points rather than bottom and top points
                double infoPossibleVert = targetAnchorPoint.Y - (infoH - InfoBoxAnchorInset) - 50;

                // If it can fit, then place it there, otherwise use the rect calculated above
                if (infoPossibleVert + infoH < containerRect.Bottom)
                {
                    // Example: anchor Y 300, box height 200. Below gives a top of 345 (45 px under
                    // the anchor); flopped gives 55, so the box's bottom sits 45 px above the
                    // anchor at 255.
                    infoDesiredVert = infoPossibleVert;
                }
            }

            // Top overflow of a flopped box is not checked here; the clamp below pulls it back
            // inside.
            result.Item2 = (float)infoDesiredVert;

        }
        else if (relPos == RelativePosition.Below || relPos == RelativePosition.Above)
        {
            if (relPos == RelativePosition.Below)
            {
                // Place it just inside of the container below it
                result.Item2 = containerRect.Top + 75;
            }
            else
            {
                // Place it just inside of the container under it
                result.Item2 = containerRect.Bottom - (float)infoH - 75;
            }

            // The desired viewpoint of the info box based on the target view anchor point
            double infoDesiredHoriz = targetAnchorPoint.X - (infoW - InfoBoxAnchorInset) - 50;

            // If the calculated view doesn't fit in the content view
            if (infoDesiredHoriz < containerRect.Left)
            {
                // Flop over the info box so it's displayed to the right of the target anchor point instead to the left
                // Subtract 50 more for next to the target points rather than bottom and top points
                double infoPossibleHoriz = targetAnchorPoint.X - InfoBoxAnchorInset + 50;

                // If it can fit, then place it there, otherwise use the rect calculated above
                if (infoPossibleHoriz + infoW < containerRect.Right)
                {
                    // Mirrors the vertical case. By default the box's right edge sits 45 px left
                    // of the anchor; it flops so its left edge is 45 px right of the anchor only
                    // when the default would leave the container on the left.
                    infoDesiredHoriz = infoPossibleHoriz;
                }
            }

            // Right-edge overflow of the default placement is left to the clamp below.
            result.Item1 = (float)infoDesiredHoriz;
        }

        // Bound it to the container rect
        if (result.Item1 < containerRect.Left)
        {
            // Clamping moves the box without resizing it, so it assumes infoW and infoH fit within
            // the container.
            result.Item1 = containerRect.Left;
        }
        else if (result.Item1 + infoW > containerRect.Right)
        {
            result.Item1 = containerRect.Right - (float)infoW;
        }

        if (result.Item2 < containerRect.Top)
        {
            result.Item2 = containerRect.Top;
        }
        else if (result.Item2 + infoH > containerRect.Bottom)
        {
            result.Item2 = containerRect.Bottom - (float)infoH;
        }

        return new BritezaPoint(result.Item1, result.Item2);
    }

    /// <summary>
    /// Gets the arrow control point
    /// </summary>
    /// <param name="startPoint">Start point of the curve</param>
    /// <param name="endPoint">End point of the curve</param>
    /// <param name="positionRelativeToTarget">Position of the start point relative to the end point</param>
    /// <param name="anchorLocation">Anchorlocation of the end point</param>
    /// <returns>The control point of the arrow curve</returns>
    public static BritezaPoint GetArrowControlPoint(BritezaPoint startPoint, BritezaPoint endPoint, RelativePosition positionRelativeToTarget, AnchorLocation anchorLocation)
    {
        // Stays (0,0) for Overlapped, or for an anchor that isn't one of the two corners
        // GetInfoBoxAnchorPoint picks for this position. The two methods must stay in step.
        BritezaPoint controlPoint = new();
        if (positionRelativeToTarget == RelativePosition.RightOf)
        {
            // Anchor points are the top left or bottom left
            if (anchorLocation == AnchorLocation.TopLeft)
            {
                if (startPoint.Y < endPoint.Y)
                {
                    // Here the start is above the end. The control point is pushed above the start
                    // and out by half the horizontal gap, so the curve bows away before turning
                    // in. Example: start (100,100) and end (40,160) give control (130,40).
                    controlPoint = new BritezaPoint(startPoint.X - ((endPoint.X - startPoint.X) / 2), startPoint.Y - (endPoint.Y - startPoint.Y));
                }
                else
                {
                    // Otherwise the control point is the corner (start.X, end.Y), giving a single
                    // smooth bend.
                    controlPoint = new BritezaPoint(startPoint.X, endPoint.Y);
                }
            }
            else if (anchorLocation == AnchorLocation.BottomLeft)
            {
                if (startPoint.Y < endPoint.Y)
                {
                    controlPoint = new BritezaPoint(startPoint.X, endPoint.Y);
                }
                else
                {
                    controlPoint = new BritezaPoint(startPoint.X - ((endPoint.X - startPoint.X) / 2), startPoint.Y + (startPoint.Y - endPoint.Y));
                }
            }
        }
        else if (positionRelativeToTarget == RelativePosition.LeftOf)
        {
            // Anchor points are the top right or bottom right
            if (anchorLocation == AnchorLocation.TopRight)
            {
                if (startPoint.Y < endPoint.Y)
                {
                    controlPoint = new BritezaPoint(startPoint.X + ((endPoint.X - startPoint.X) / 2), startPoint.Y - (endPoint.Y - startPoint.Y));
                }
                else
                {
                    controlPoint = new BritezaPoint(startPoint.X, endPoint.Y);
                }
            }
            else if (anchorLocation == AnchorLocation.BottomRight)
            {
                if (startPoint.Y < endPoint.Y)
                {
                    controlPoint = new BritezaPoint(startPoint.X, endPoint.Y);
                }
                else
                {
                    controlPoint = new BritezaPoint(startPoint.X + ((endPoint.X - startPoint.X) / 2), startPoint.Y + (startPoint.Y - endPoint.Y));
                }
            }
        }
        else if (positionRelativeToTarget == RelativePosition.Above)
        {
            // Anchor points are the bottom left or bottom right
            if (anchorLocation == AnchorLocation.BottomLeft)
            {
                if (startPoint.X < endPoint.X)
                {
                    controlPoint = new BritezaPoint(startPoint.X - (endPoint.X - startPoint.X), startPoint.Y + ((endPoint.Y - startPoint.Y) / 2));
                }
                else
                {
                    controlPoint = new BritezaPoint(endPoint.X, startPoint.Y);
                }
            }
            else if (anchorLocation == AnchorLocation.BottomRight)
            {
                if (startPoint.X < endPoint.X)
                {
                    controlPoint = new BritezaPoint(endPoint.X, startPoint.Y);
                }
                else
                {
                    controlPoint = new BritezaPoint(startPoint.X + (startPoint.X - endPoint.X), startPoint.Y + ((endPoint.Y - startPoint.Y) / 2));
                }
            }
        }
        else if (positionRelativeToTarget == RelativePosition.Below)
        {
            // Anchor points are the top left or top rigt
            if (anchorLocation == AnchorLocation.TopLeft)
            {
                if (startPoint.X < endPoint.X)
                {
                    controlPoint = new BritezaPoint(startPoint.X - (endPoint.X - startPoint.X), startPoint.Y - ((startPoint.Y - endPoint.Y) / 2));
                }
                else
                {
                    controlPoint = new BritezaPoint(endPoint.X, startPoint.Y);
                }
            }
            else if (anchorLocation == AnchorLocation.TopRight)
            {
                if (startPoint.X < endPoint.X)
                {
                    controlPoint = new BritezaPoint(endPoint.X, startPoint.Y);
                }
                else
                {
                    controlPoint = new BritezaPoint(startPoint.X + (startPoint.X - endPoint.X), startPoint.Y - ((startPoint.Y - endPoint.Y) / 2));
                }
            }
        }

        return controlPoint;
    }

    /// <summary>
    /// Gets the target anchor points given the position the info box is relative to the target
    /// </summary>
    /// <param name="targetRect">Target rectangle</param>
    /// <param name="infoRelativeToTarget">Info box position relative to the target</param>
    /// <returns>New BritezaPoint of the target anchor point</returns>
    public static BritezaPoint GetTargetAnchorPoint(BritezaRect targetRect, RelativePosition infoRelativeToTarget)
    {
        // Overlapped matches no branch and returns (0,0).
        BritezaPoint point = new();

        if (infoRelativeToTarget == RelativePosition.RightOf)
        {
            // TargetAnchorInset is negative, so the point lands outside the target. For example,
            // RightMiddle gives X = Right + 20 at the middle of the facing edge.
            point = GetAnchorPoint(targetRect, AnchorLocation.RightMiddle, TargetAnchorInset);
        }
        else if (infoRelativeToTarget == RelativePosition.Below)
        {
            point = GetAnchorPoint(targetRect, AnchorLocation.BottomMiddle, TargetAnchorInset);
        }
        else if (infoRelativeToTarget == RelativePosition.LeftOf)
        {
            point = GetAnchorPoint(targetRect, AnchorLocation.LeftMiddle, TargetAnchorInset);
        }
        else if (infoRelativeToTarget == RelativePosition.Above)
        {
            point = GetAnchorPoint(targetRect, AnchorLocation.TopMiddle, TargetAnchorInset);
        }

        return point;
    }

    /// <summary>
    /// Gets the anchor point to start an arrow from the InfoBox. Checks which corner of the info rectangle is closer to the target to provide a shorter arrow
    /// </summary>
    /// <param name="infoRect">InfoBox rectangle</param>
    /// <param name="targetRect">Target rectangle</param>
    /// <param name="infoRelativeToTarget">Relative position of the InfoBox to the target</param>
    /// <returns>New BritezaPoint of the InfoBox anchor point</returns>
    public static BritezaPoint GetInfoBoxAnchorPoint(BritezaRect infoRect, BritezaRect targetRect, RelativePosition infoRelativeToTarget, out AnchorLocation anchorLocation)
    {
        var targetAnchorPoint = GetTargetAnchorPoint(targetRect, infoRelativeToTarget);

        BritezaPoint point1;
        BritezaPoint point2;

        AnchorLocation anchorLocation1;
        AnchorLocation anchorLocation2;

        // Get the 2 corners for the info rect for the anchor points
        if (infoRelativeToTarget == RelativePosition.RightOf)
        {
            // Each case offers the two corners on the side of the box that faces the target.
            anchorLocation1 = AnchorLocation.TopLeft;
            anchorLocation2 = AnchorLocation.BottomLeft;
            point1 = GetAnchorPoint(infoRect, anchorLocation1, InfoBoxAnchorInset);
            point2 = GetAnchorPoint(infoRect, anchorLocation2, InfoBoxAnchorInset);
        }
        else if (infoRelativeToTarget == RelativePosition.Below)
        {
            anchorLocation1 = AnchorLocation.TopRight;
            anchorLocation2 = AnchorLocation.TopLeft;
            point1 = GetAnchorPoint(infoRect, anchorLocation1, InfoBoxAnchorInset);
            point2 = GetAnchorPoint(infoRect, anchorLocation2, InfoBoxAnchorInset);
        }
        else if (infoRelativeToTarget == RelativePosition.LeftOf)
        {
            anchorLocation1 = AnchorLocation.TopRight;
            anchorLocation2 = AnchorLocation.BottomRight;
            point1 = GetAnchorPoint(infoRect, anchorLocation1, InfoBoxAnchorInset);
            point2 = GetAnchorPoint(infoRect, anchorLocation2, InfoBoxAnchorInset);
        }
        else // Above
        {
            // This branch also handles Overlapped, whose target anchor is (0,0).
            anchorLocation1 = AnchorLocation.BottomRight;
            anchorLocation2 = AnchorLocation.BottomLeft;
            point1 = GetAnchorPoint(infoRect, anchorLocation1, InfoBoxAnchorInset);
            point2 = GetAnchorPoint(infoRect, anchorLocation2, InfoBoxAnchorInset);
        }

        // Find which point is closer to the target anchor point
        var dist1 = GetDistance(targetAnchorPoint, point1);
        var dist2 = GetDistance(targetAnchorPoint, point2);

        // On equal distances anchorLocation2 wins. The out value and the returned point always
        // come from the same corner.
        anchorLocation = dist1 < dist2 ? anchorLocation1 : anchorLocation2;

        return dist1 < dist2 ? point1 : point2;
    }

    /// <summary>
    /// Gets the relative position of rect1 to rect2
    /// </summary>
    /// <param name="rect1">The first rect</param>
    /// <param name="rect2">The second rect</param>
    /// <returns><c>RelativePosition</c> indicating the relative position of <c>rect1</c> to <c>rect2</c></returns>
    public static RelativePosition RelativePositionOf(BritezaRect rect1, BritezaRect rect2)
    {
        // The result describes rect2 relative to rect1: LeftOf means rect2 lies wholly left of
        // rect1. Horizontal tests run first, so a diagonal placement reports LeftOf or RightOf.
        // Edges that touch exactly count as separate, not Overlapped.
        if (rect2.Right <= rect1.Left)
        {
            return RelativePosition.LeftOf;
        }
        else if (rect2.Left >= rect1.Right)
        {
            return RelativePosition.RightOf;
        }
        else if (rect2.Bottom <= rect1.Top)
        {
            return RelativePosition.Above;
        }
        else if (rect2.Top >= rect1.Bottom)
        {
            return RelativePosition.Below;
        }
        else
        {
            // Rectangles intersect
            return RelativePosition.Overlapped;
        }
    }

    /// <summary>
    /// Gets the largest rectangle possible aftering ubtracting rectToSubtract from srcRect
    /// </summary>
    /// <param name="srcRect">Rectangle to be modified</param>
    /// <param name="rectToSubtract">Rectangle to subtract</param>
    /// <returns>New Rectangle that is a copy of the srcRect with rectToSubtract subtracted from it</returns>
    public static BritezaRect GetLargestRectAfterSubtraction(BritezaRect srcRect, BritezaRect rectToSubtract)
    {
        if (srcRect.IsEmpty)
        {
            return BritezaRect.Empty;
        }

        var intersectingRect = BritezaRect.Intersect(srcRect, rectToSubtract);

        if (intersectingRect.IsEmpty)
        {
            return srcRect;
        }

        // Builds up to four candidate strips, each spanning srcRect's full height or width on one
        // side of rectToSubtract. Example: (0,0,100,100) minus (30,0,20,100) leaves 50x100 at x=50
        // and 30x100 at x=0; the first is returned.
        var rectList = new List<BritezaRect>();

        // Right
        var leftRect = new BritezaRect(rectToSubtract.Right, srcRect.Top, Math.Max(0, srcRect.Right - rectToSubtract.Right), Math.Max(0, srcRect.Height));
        // Strips with zero width or height are dropped. A strip within 1.5 px in both dimensions
        // of one already kept is also skipped, so earlier candidates in this order take
        // precedence.
        if (leftRect.Width > 0 && leftRect.Height > 0 && !RectsContainSize(rectList, leftRect, 1.5))
        {
            rectList.Add(leftRect);
        }

        // Left
        var rightRect = new BritezaRect(srcRect.Left, srcRect.Top, Math.Max(0, rectToSubtract.Left - srcRect.Left), Math.Max(0, srcRect.Height));
        if (rightRect.Width > 0 && rightRect.Height > 0 && !RectsContainSize(rectList, rightRect, 1.5))
        {
            rectList.Add(rightRect);
        }

        // Bottom
        var bottomRect = new BritezaRect(srcRect.Left, rectToSubtract.Bottom, Math.Max(0, srcRect.Width), Math.Max(0, srcRect.Bottom - rectToSubtract.Bottom));
        if (bottomRect.Width > 0 && bottomRect.Height > 0 && !RectsContainSize(rectList, bottomRect, 1.5))
        {
            rectList.Add(bottomRect);
        }

        // Top
        var topRect = new BritezaRect(srcRect.Left, srcRect.Top, Math.Max(0, srcRect.Width), Math.Max(0, rectToSubtract.Top - srcRect.Top));
        if (topRect.Width > 0 && topRect.Height > 0 && !RectsContainSize(rectList, topRect, 1.5))
        {
            rectList.Add(topRect);
        }

        if (rectList.Count > 0)
        {
            // Largest area first. List.Sort is unstable, so equal areas may come back in either
            // order.
            rectList.Sort((r1, r2) =>
            {
                return (r2.Width * r2.Height).CompareTo(r1.Width * r1.Height);
            });
            return rectList[0];  //returning the biggest Rect;
        }

        // Reached only when rectToSubtract covers srcRect on all four sides.
        return default;
    }

    /// <summary>
    /// Gets the slop of the line, if it's a vertical line then NaN is returned
    /// </summary>
    /// <remarks>
    /// Just returning the raw calculated value for line slope is giving some weird bugs when dealing with very large/small slopes. The drawn line wants to be vertical,
    /// but the point values are rounded differently when building the path and vertical line points are +/- a pen width apart.  To fix it vertical lines return a slope
    /// of NaN and then when we're getting the the line points, if slope == NaN, we just hard-code the points to be correct.
    /// </remarks>
    /// <param name="p1">Start of the line</param>
    /// <param name="p2">End of the line</param>
    /// <returns>NaN or the calculated slope of the line</returns>
    public static double GetLineSlope(BritezaPoint p1, BritezaPoint p2)
    {
        // If the difference in X values is really small (due to floating point rounding errors) then just call this a vertical line, otherwise do the calculation normally.
        // Compare against 0.05 instead of 0 because of floating point rounding errors making it something like 0.00003205 when it's really 0.0000
        if (Math.Abs(p2.X - p1.X) < 0.05)
        {
            // Callers must test with double.IsNaN, since NaN compares unequal to everything,
            // itself included.
            return double.NaN;
        }
        else
        {
            var slope = (p2.Y - p1.Y) / (p2.X - p1.X);
            return slope;
        }
    }

    /// <summary>
    /// Gets the tip points of the arrow
    /// </summary>
    /// <param name="arrow">Arrow to get tip points for</param>
    /// <returns>Tuple of arrows tips' start, arrowhead point 2, and arrowhead point 3</returns>
    public static Tuple<BritezaPoint, BritezaPoint, BritezaPoint> GetArrowTipPoints(ArrowInfo arrow)
    {
        // Tip size uses the straight start-to-end distance, not the curve length: 30% of it,
        // capped at 30 px. A 200 px arrow gets 30 px barbs and a 50 px arrow gets 15 px.
        var arrowTailLength = (float)Math.Sqrt(Math.Pow((arrow.StartPoint.X - arrow.EndPoint.X), 2) + Math.Pow((arrow.StartPoint.Y - arrow.EndPoint.Y), 2));
        arrowTailLength = arrowTailLength * GuidedWalkthroughOverlayHelper.ArrowTailLengthPct;
        arrowTailLength = Math.Min(arrowTailLength, GuidedWalkthroughOverlayHelper.ArrowTailLengthMax);
        // Control-to-end is the curve's tangent at its end, so the head follows the curve's final
        // direction. If control equals end, Atan2(0,0) is 0 and the barbs point left.
        var ang = (float)Math.Atan2((arrow.EndPoint.Y - arrow.ControlPoint.Y), (arrow.EndPoint.X - arrow.ControlPoint.X));
        // Adding PI points back along the shaft; ArrowTailAngle (about 30 degrees) spreads the two
        // barbs either side of it.
        var tipPoint2X = (float)Math.Cos(ang + GuidedWalkthroughOverlayHelper.ArrowTailAngle + Math.PI) * arrowTailLength;
        var tipPoint2Y = (float)Math.Sin(ang + GuidedWalkthroughOverlayHelper.ArrowTailAngle + Math.PI) * arrowTailLength;
        var tipPoint3X = (float)Math.Cos(ang - GuidedWalkthroughOverlayHelper.ArrowTailAngle + Math.PI) * arrowTailLength;
        var tipPoint3Y = (float)Math.Sin(ang - GuidedWalkthroughOverlayHelper.ArrowTailAngle + Math.PI) * arrowTailLength;

        // The first item is the tip itself, which is the arrow's end point.
        return new Tuple<BritezaPoint, BritezaPoint, BritezaPoint>(
            new BritezaPoint(arrow.EndPoint.X, arrow.EndPoint.Y),
            new BritezaPoint(arrow.EndPoint.X + tipPoint2X, arrow.EndPoint.Y + tipPoint2Y),
            new BritezaPoint(arrow.EndPoint.X + tipPoint3X, arrow.EndPoint.Y + tipPoint3Y));
    }

    /// <summary>
    /// Helper method to get different anchor points based on passed in corner/middle points
    /// </summary>
    /// <param name="container">Parent container</param>
    /// <param name="anchorLocation">Anchor location</param>
    /// <param name="inset">Inset to add to the point (Positive on left and top, negative on bottom and right)</param>
    /// <returns>New BritezaPoint of the desired anchor point</returns>
    private static BritezaPoint GetAnchorPoint(BritezaRect container, AnchorLocation anchorLocation, float inset)
    {
        // A positive inset moves points inward and a negative one outward. Middle points apply it
        // only on the axis across their edge. Example: inset 5 on TopRight of (0,0,100,50) gives
        // (95,5).
        if (anchorLocation == AnchorLocation.TopLeft)
        {
            return new BritezaPoint(container.Left + inset, container.Top + inset);
        }
        else if (anchorLocation == AnchorLocation.TopMiddle)
        {
            return new BritezaPoint(container.Left + (container.Width / 2), container.Top + inset);
        }
        else if (anchorLocation == AnchorLocation.TopRight)
        {
            return new BritezaPoint(container.Right - inset, container.Top + inset);
        }
        else if (anchorLocation == AnchorLocation.LeftMiddle)
        {
            return new BritezaPoint(container.Left + inset, container.Top + (container.Height / 2));
        }
        else if (anchorLocation == AnchorLocation.RightMiddle)
        {
            return new BritezaPoint(container.Right - inset, container.Top + (container.Height / 2));
        }
        else if (anchorLocation == AnchorLocation.BottomLeft)
        {
            return new BritezaPoint(container.Left + inset, container.Bottom - inset);
        }
        else if (anchorLocation == AnchorLocation.BottomMiddle)
        {
            return new BritezaPoint(container.Left + (container.Width / 2), container.Bottom - inset);
        }
        else if (anchorLocation == AnchorLocation.BottomRight)
        {
            return new BritezaPoint(container.Right - inset, container.Bottom - inset);
        }

        // Any other AnchorLocation value yields (0,0).
        return new BritezaPoint(0, 0);
    }

    /// <summary>
    /// Gets the exact distance between two BritezaPoints
    /// </summary>
    /// <param name="point1">First point</param>
    /// <param name="point2">Second point</param>
    /// <returns>The distance between two BritezaPoints</returns>
    private static double GetDistance(BritezaPoint point1, BritezaPoint point2)
    {
        var xDiff = point2.X - point1.X;
        var yDiff = point2.Y - point1.Y;

        return Math.Sqrt((xDiff * xDiff) + (yDiff * yDiff));
    }

    /// <summary>
    /// Compares size only, ignoring position, and needs both width and height within epsilon.
    /// </summary>
    private static bool RectsContainSize(List<BritezaRect> rects, BritezaRect rect, double epsilon)
    {
        return rects.Any(r => Math.Abs(r.Width - rect.Width) < epsilon && Math.Abs(r.Height - rect.Height) < epsilon);
    }
}
