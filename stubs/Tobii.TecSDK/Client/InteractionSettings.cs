// Stand-in for the TecSDK eye-tracker client SDK: the profile's interaction settings; null values are unset.
using System;

namespace Tobii.TecSDK.Client
{
    public class InteractionSettings
    {
        public InteractionSettings()
        {
            BlinkSettings = new BlinkSettings();
            SwitchSettings = new SwitchSettings();
            FeedbackSettings = new FeedbackSettings();
        }

        public TimeSpan? DwellTime { get; set; }

        public ActivationMethod? ActivationMethod { get; set; }

        public BlinkSettings BlinkSettings { get; set; }

        public SwitchSettings SwitchSettings { get; set; }

        public FeedbackSettings FeedbackSettings { get; set; }
    }
}
