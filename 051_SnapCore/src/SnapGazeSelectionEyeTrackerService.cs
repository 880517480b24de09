/*
 * Defines AccessMethodSharpen, a small value type for sharpen settings, and a service that exposes
 * the eye control wrapper's interaction regions to the gaze selection access method. The service
 * forwards region set and clear calls straight to the wrapper. It re-raises the wrapper's enter,
 * leave and activate events as GazeSelectionRegionEventArgs that carry the region id. It
 * subscribes in its constructor and unsubscribes in Dispose, so it must be disposed to detach from
 * the wrapper.
 */
namespace Snap.Core
{
    public struct AccessMethodSharpen
    {
        /// <summary>
        /// The setters are private, so values come only from Create, Disabled or
        /// default(AccessMethodSharpen).
        /// </summary>
        public SharpenType Type { get; private set; }

        public double FeedbackRadius { get; private set; }

        public Briteza.Access.HighlightTiming Timing { get; private set; }

        public static AccessMethodSharpen Create(SharpenType type, double feedbackRadius, Briteza.Access.HighlightTiming timing)
        {
            return new AccessMethodSharpen() { Type = type, FeedbackRadius = feedbackRadius, Timing = timing };
        }

        /// <summary>
        /// A preset with SharpenType.None, radius 0 and both timing values set to -1. It is created
        /// once and returned by copy.
        /// </summary>
        public static AccessMethodSharpen Disabled { get; } = new AccessMethodSharpen() { Type = SharpenType.None, FeedbackRadius = 0, Timing = new Briteza.Access.HighlightTiming(-1, -1) };
    }

    public class SnapGazeSelectionEyeTrackerService : Briteza.Access.BasicAccess.IGazeSelectionEyeTrackerService, System.IDisposable
    {
        private Snap.Core.Services.IEyeControlWrapper _eyeTracker;

        public SnapGazeSelectionEyeTrackerService()
        {
            // The first access to EyeTracker resolves the wrapper here, at construction. Events
            // raised before any consumer subscribes are dropped by the null-conditional invokes.
            this.EyeTracker.OnInteractionRegionEnter += this.OnInteractionRegionEnterEvent;
            this.EyeTracker.OnInteractionRegionLeave += this.OnInteractionRegionLeaveEvent;
            this.EyeTracker.OnInteractionRegionActivate += this.OnInteractionRegionActivateEvent;
        }

        private Snap.Core.Services.IEyeControlWrapper EyeTracker => this._eyeTracker ?? (this._eyeTracker = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.Services.IEyeControlWrapper>());

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public void ClearAllInteractionRegions()
        {
            this.EyeTracker.ClearAllInteractionRegions();
        }

        public void SetInteractionRegions(Briteza.Access.BasicAccess.GazeSelectionInteractionRegion[] regions)
        {
            this.EyeTracker.SetInteractionRegions(regions);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit Dispose path unsubscribes. The class has no finalizer, so a false
            // value can only come from a subclass.
            if (!disposing)
                return;
            this.EyeTracker.OnInteractionRegionEnter -= this.OnInteractionRegionEnterEvent;
            this.EyeTracker.OnInteractionRegionLeave -= this.OnInteractionRegionLeaveEvent;
            this.EyeTracker.OnInteractionRegionActivate -= this.OnInteractionRegionActivateEvent;
        }

        public event System.EventHandler<Briteza.Access.BasicAccess.GazeSelectionRegionEventArgs> OnInteractionRegionActivate;

        public event System.EventHandler<Briteza.Access.BasicAccess.GazeSelectionRegionEventArgs> OnInteractionRegionEnter;

        public event System.EventHandler<Briteza.Access.BasicAccess.GazeSelectionRegionEventArgs> OnInteractionRegionLeave;

        private void OnInteractionRegionEnterEvent(object sender, Snap.Core.Services.RegionEventArgs e)
        {
            // The original sender is passed through, and only the region id is copied into the new
            // args.
            this.OnInteractionRegionEnter?.Invoke(sender, new Briteza.Access.BasicAccess.GazeSelectionRegionEventArgs(e.Id));
        }

        private void OnInteractionRegionLeaveEvent(object sender, Snap.Core.Services.RegionEventArgs e)
        {
            this.OnInteractionRegionLeave?.Invoke(sender, new Briteza.Access.BasicAccess.GazeSelectionRegionEventArgs(e.Id));
        }

        private void OnInteractionRegionActivateEvent(object sender, Snap.Core.Services.RegionEventArgs e)
        {
            this.OnInteractionRegionActivate?.Invoke(sender, new Briteza.Access.BasicAccess.GazeSelectionRegionEventArgs(e.Id));
        }
    }
}
