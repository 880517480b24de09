// Stand-in for the online event reporting (a cloud service, not rebuilt here): events are only kept in the offline bag.
using System;
using System.IO;
using Snap.Core.EntityModel;
using Snap.Core.Services;

namespace Snap.Core.EventTracking.UserEvents
{
    /// <summary>
    /// Keeps the user's events in a bag in the user's folder until they can be sent.
    /// </summary>
    public sealed class CloudUserEventTracker : IQuadaDorUserEventTracker, IDisposable
    {
        private const string OfflineEventsFileName = "OfflineEvents.sqlite";

        public CloudUserEventTracker(IUser user)
        {
            OfflineEventsBag = new PersistentBag<TrackedUserButtonActivationEvent>(
                Path.Combine(user.Descriptor.UserFolderPath, OfflineEventsFileName));
        }

        /// <summary>
        /// The events not sent yet.
        /// </summary>
        public PersistentBag<TrackedUserButtonActivationEvent> OfflineEventsBag { get; }

        public void TrackEvent(TrackedUserButtonActivationEvent userEvent)
        {
            OfflineEventsBag.Add(userEvent);
        }

        public void Dispose()
        {
            OfflineEventsBag.Dispose();
        }
    }
}
