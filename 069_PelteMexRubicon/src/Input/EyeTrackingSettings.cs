/*
 * Provides eye-tracking settings through a static Factory, because the constructor is private. The
 * profile name is the only stored state, the remaining getters return fixed values, and
 * SettingsChanged fires only when RaiseSettingsChangeEvent is called.
 */
using System.Collections.Generic;
using PelteMex.Rubicon.Identity;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input
{
    [RubiconObjectProxyable]
    public class EyeTrackingSettings
    {
        /// <summary>
        /// Null until SetProfile is called; whatever string is passed, null included, is kept as
        /// given.
        /// </summary>
        private string _currentProfile;

        #region Events

        public event EyeTrackingSettingsChangedHandler SettingsChanged;

        /// <summary>
        /// The null-conditional call makes raising the event with no subscribers a no-op.
        /// SetProfile does not raise it, so callers must raise it themselves after changing
        /// settings.
        /// </summary>
        public void RaiseSettingsChangeEvent()
        {
            SettingsChanged?.Invoke(this);
        }

        #endregion

        #region Public Methods

        public static EyeTrackingSettings Factory()
        {
            return new EyeTrackingSettings();
        }

        public void SetProfile(string profileName)
        {
            _currentProfile = profileName;
        }

        /// <summary>
        /// Returns null if SetProfile has not been called yet.
        /// </summary>
        public string GetProfile()
        {
            return _currentProfile;
        }

        /// <summary>
        /// A new list is built on every call, so any changes a caller makes to it are not seen by
        /// later calls.
        /// </summary>
        public List<string> GetAllProfiles()
        {
            return new List<string>{ "Profile 1", "Profile 2", "Profile 3" };
        }

        public EyeTrackingActivationMethod GetActivationMethod()
        {
            return EyeTrackingActivationMethod.Dwell;
        }

        public void SetActivationMethod(EyeTrackingActivationMethod method)
        {
            
        }

        /// <summary>
        /// Times here are in milliseconds, as the setter parameter names show: 1000 for dwell, 100
        /// for switch wait, and 100 to 500 for the blink range.
        /// </summary>
        public int GetDwellTime()
        {
            return 1000;
        }

        public void SetDwellTime(int dwellTimeMilliseconds)
        {
            
        }

        public int GetSwitchWaitTime()
        {
            return 100;
        }

        public void SetSwitchWaitTime(int waitTimeMilliseconds)
        {
            
        }

        public int GetMinBlinkTime()
        {
            return 100;
        }

        public void SetMinBlinkTime(int blinkTimeMilliseconds)
        {
            
        }

        public int GetMaxBlinkTime()
        {
            return 500;
        }

        public void SetMaxBlinkTime(int blinkTimeMilliseconds)
        {
            
        }

        public EyeTrackingFeedbackType GetFeedbackType()
        {
            return EyeTrackingFeedbackType.ShrinkingDot;
        }

        public void SetFeedbackType(EyeTrackingFeedbackType feedbackType)
        {
            
        }

        public EyeTrackingFeedbackDotSize GetFeedbackDotSize()
        {
            return EyeTrackingFeedbackDotSize.Small;
        }

        public void SetFeedbackDotSize(EyeTrackingFeedbackDotSize dotSize)
        {
            
        }

        public string GetFeedbackDotColor()
        {
            return "#FF0000";
        }

        public void SetFeedbackDotColor()
        {

        }
        #endregion

        private EyeTrackingSettings() {}
    }
}
