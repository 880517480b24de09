/*
 * Computes the center point and radius of a circle centered in the given frame once, at
 * construction.
 */
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt;

public class GraphMetrics
{
   public GraphMetrics(BritezaRect insetFrame)
   {
      InsetFrame = insetFrame;
      CenterX = insetFrame.Left + insetFrame.Width / 2f;
      CenterY = insetFrame.Top + insetFrame.Height / 2f;
      // Only the width sets the radius, so a frame's height has no effect on it.
      Radius = insetFrame.Width / 2f;
   }

   public BritezaRect InsetFrame { get; }

   public float CenterX { get; }

   public float CenterY { get; }

   public float Radius { get; }
}
