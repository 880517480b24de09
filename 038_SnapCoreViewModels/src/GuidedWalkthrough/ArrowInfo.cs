/*
 * Start, end and control points that together shape one walkthrough arrow.
 */
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public struct ArrowInfo
    {
        public BritezaPoint StartPoint;
        public BritezaPoint EndPoint;
        public BritezaPoint ControlPoint;
    }
}
