/*
 * Immutable record of fourteen eye-control settings covering dwell and blink timing, switch timing
 * and key, feedback appearance, activation method and offscreen options, all set by the public
 * constructor.
 */
namespace Snap.Core.Services
{
    using System;

    using Briteza.Access.BasicAccess;

    using Common;

    public class LegacyEyeControlSettings
    {
        /// <summary>
        /// Leaves every property at its default (zero, false or null) and can only be called from
        /// inside the class or through reflection.
        /// </summary>
        private LegacyEyeControlSettings()
        {
        }
        /// <summary>
        /// Parameters take switch press before switch repeat duration, the reverse of the property
        /// order below; being adjacent ints, swapped arguments would still compile.
        /// </summary>
        public LegacyEyeControlSettings(
            int dwellTime,
            int minBlinkTime,
            int maxBlinkTime,
            int switchPressDuration,
            int switchRepeatDuration,
            int feedbackColor,
            double feedbackRadius,
            bool? preventsReselection,
            GazeSelectionActivationMethod activationMethod,
            DwellFeedbackType dwellFeedbackType,
            StaticFeedbackType staticFeedbackType,
            ConsoleKey? switchKey,
            bool offscreenSleepOnGazeEnabled,
            bool offscreenMenuEnabled)
        {
            DwellTime = dwellTime;
            MinBlinkTime = minBlinkTime;
            MaxBlinkTime = maxBlinkTime;
            SwitchPressDuration = switchPressDuration;
            SwitchRepeatDuration = switchRepeatDuration;
            // The feedbackColor argument is stored unchanged as FeedbackColorArgb.
            FeedbackColorArgb = feedbackColor;
            FeedbackRadius = feedbackRadius;
            // A null preventsReselection stays null, which is distinct from false; likewise a null
            // switchKey leaves SwitchKey without a key.
            PreventReselection = preventsReselection;
            ActivationMethod = activationMethod;
            DwellFeedbackType = dwellFeedbackType;
            StaticFeedbackType = staticFeedbackType;
            SwitchKey = switchKey;
            OffscreenSleepOnGazeEnabled = offscreenSleepOnGazeEnabled;
            OffscreenMenuEnabled = offscreenMenuEnabled;
        }

        public int DwellTime { get; }
        public int MinBlinkTime { get; }
        public int MaxBlinkTime { get; }
        public int SwitchRepeatDuration { get; }
        public int SwitchPressDuration { get; }
        public int FeedbackColorArgb { get; }
        public double FeedbackRadius { get; }
        public bool? PreventReselection { get; }
        public GazeSelectionActivationMethod ActivationMethod { get; }
        public DwellFeedbackType DwellFeedbackType { get; }
        public StaticFeedbackType StaticFeedbackType { get; }
        public ConsoleKey? SwitchKey { get; }
        public bool OffscreenSleepOnGazeEnabled { get; }
        public bool OffscreenMenuEnabled { get; }
    }
}
