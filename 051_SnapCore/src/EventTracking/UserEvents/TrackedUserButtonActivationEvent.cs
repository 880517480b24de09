using System;
using Briteza.Access;
using Snap.Core.EntityModel;

namespace Snap.Core.EventTracking.UserEvents
{
    /// <summary>
    /// A button press to be reported for the user: which button, how it was activated, whether it
    /// was modeling, on which device and for which user.
    /// </summary>
    public class TrackedUserButtonActivationEvent
    {
        /// <summary>
        /// For deserialization of stored events.
        /// </summary>
        public TrackedUserButtonActivationEvent()
        {
        }

        public TrackedUserButtonActivationEvent(Button button, AccessMethodType activationMethod, bool modelingMode,
            string deviceName, string hardwareIdentifier, Guid userUniqueId, string userFriendlyName)
        {
            TimestampUtc = DateTime.UtcNow;
            ButtonUniqueId = button.UniqueId;
            ButtonLabel = button.Label;
            ActivationMethod = activationMethod;
            ModelingMode = modelingMode;
            DeviceName = deviceName;
            HardwareIdentifier = hardwareIdentifier;
            UserUniqueId = userUniqueId;
            UserFriendlyName = userFriendlyName;
        }

        public string EventName { get; set; } = EventNames.ButtonActivated;

        public DateTime TimestampUtc { get; set; }

        public Guid ButtonUniqueId { get; set; }

        public string ButtonLabel { get; set; }

        public AccessMethodType ActivationMethod { get; set; }

        public bool ModelingMode { get; set; }

        public string DeviceName { get; set; }

        public string HardwareIdentifier { get; set; }

        public Guid UserUniqueId { get; set; }

        public string UserFriendlyName { get; set; }
    }
}
