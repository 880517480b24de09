// Stand-in for the EyeAssist eye-tracker client SDK: settings kept in memory, with no engine to apply them.
using System;
using System.Windows.Input;
using TobiiPeltemex.EyeAssist.Client.Interaction;

namespace TobiiPeltemex.EyeAssist.Client.Settings
{
    /// <summary>
    /// The engine's global interaction settings.
    /// </summary>
    public class SettingsProvider
    {
        private bool _globalPause;

        /// <summary>
        /// Raised when GlobalPause takes a new value.
        /// </summary>
        public event EventHandler<SettingsChangedEventArgs<bool>> GlobalPauseChanged;

        public bool GlobalPause
        {
            get => _globalPause;
            set
            {
                if (_globalPause == value)
                {
                    return;
                }

                _globalPause = value;
                GlobalPauseChanged?.Invoke(this, new SettingsChangedEventArgs<bool>(value));
            }
        }

        public bool EyeTrackingWakeOnGazeEnabled { get; set; }

        public string DwellFeedbackColor { get; set; }

        public int GlobalInteractionDwellTime { get; set; }

        public int GlobalBlinkMinClosedDuration { get; set; }

        public int GlobalBlinkMaxClosedDuration { get; set; }

        public int GlobalSwitchClickPressDuration { get; set; }

        public int GlobalSwitchClickRepeatDuration { get; set; }

        public double DwellFeedbackSize { get; set; }

        public bool ContinuousDwellActivationEnabled { get; set; }

        public ActivationMethod GlobalActivationMethod { get; set; }

        public DwellFeedbackType DwellFeedbackType { get; set; }

        public StaticFeedbackType StaticFeedbackType { get; set; }

        public Key GlobalSwitchActivationKeyboardKey { get; set; }

        public bool OffscreenMenuEnabled { get; set; }
    }
}
