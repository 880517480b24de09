/*
 * Contract for an eye tracker: it takes the full array of interaction regions in one call, can
 * clear them all, and raises activate, enter and leave events carrying region event args.
 */
using System;

namespace Briteza.Access.BasicAccess
{
    public interface IGazeSelectionEyeTrackerService
    {
        event EventHandler<GazeSelectionRegionEventArgs> OnInteractionRegionActivate;
        event EventHandler<GazeSelectionRegionEventArgs> OnInteractionRegionEnter;
        event EventHandler<GazeSelectionRegionEventArgs> OnInteractionRegionLeave;

        void ClearAllInteractionRegions();
        void SetInteractionRegions(GazeSelectionInteractionRegion[] regions);
    }
}
