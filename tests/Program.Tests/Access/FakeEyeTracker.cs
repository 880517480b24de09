/*
 * Provides the eye tracker for the gaze tests. It keeps the regions the gaze method last set or
 * cleared, and lets a test raise gaze enter and leave events by item name. The name is turned into
 * the region's Id, which is what the event arguments carry.
 */
using System;
using Briteza.Access.BasicAccess;

namespace Program.Tests.Access
{
    /// <summary>
    /// Stands for the eye tracker: keeps the regions it was given and raises gaze enter and leave on them.
    /// </summary>
    internal sealed class FakeEyeTracker : IGazeSelectionEyeTrackerService
    {
        /// <summary>
        /// Added handlers are dropped, so this event is never raised.
        /// </summary>
        public event EventHandler<GazeSelectionRegionEventArgs> OnInteractionRegionActivate { add { } remove { } }
        public event EventHandler<GazeSelectionRegionEventArgs> OnInteractionRegionEnter;
        public event EventHandler<GazeSelectionRegionEventArgs> OnInteractionRegionLeave;

        /// <summary>
        /// Starts as an empty array rather than null, so tests can assert on it before any regions
        /// are set.
        /// </summary>
        public GazeSelectionInteractionRegion[] Regions { get; private set; } = new GazeSelectionInteractionRegion[0];

        public void ClearAllInteractionRegions() => Regions = new GazeSelectionInteractionRegion[0];

        public void SetInteractionRegions(GazeSelectionInteractionRegion[] regions) => Regions = regions;

        /// <summary>
        /// Searches only the current regions, so Enter and Leave need the named item to have a
        /// region at that moment.
        /// </summary>
        public int IdOf(string name) => Array.Find(Regions, r => r.Name == name).Id;

        public void Enter(string name) => OnInteractionRegionEnter?.Invoke(this, new GazeSelectionRegionEventArgs(IdOf(name)));

        public void Leave(string name) => OnInteractionRegionLeave?.Invoke(this, new GazeSelectionRegionEventArgs(IdOf(name)));
    }
}
