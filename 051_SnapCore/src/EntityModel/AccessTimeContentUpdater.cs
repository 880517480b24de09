/*
 * Keeps each access-time button labelled with the user's current access method and that method's
 * timing value. StartUpdating links twelve properties of this class to the user settings through
 * UserSettingsBindingDescription: one method type, one scan type and ten times. Every property
 * setter, Localize and StartUpdating all end in UpdateButtonLabels, which rebuilds each managed
 * button's label in that button's own culture. GetButtonLabel reads the method and scan type
 * straight from the settings, but reads the times from this class's properties. StopUpdating
 * releases the binding and is also reached through Dispose.
 */
using System.Globalization;
using System.Linq.Expressions;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;

namespace Snap.Core.EntityModel
{
    public class AccessTimeContentUpdater : ButtonContentUpdater, ILocalizable
    {
        private AccessMethodType _accessMethodType;
        private int _auditoryTouchHoldTime;
        private int _autoScanSpeed;
        private int _gazeSelectionDwellTime;
        private int _gazeSelectionMinBlinkTime;
        private int _gazeSelectionSwitchPressDuration;
        private int _inverseScanSpeed;
        private int _mouseDwellTime;
        private int _oneSwitchPauseTime;
        private ScanType _scanType;
        /// <summary>
        /// Guards StartUpdating and StopUpdating, so one start creates at most one binding and only
        /// a stop after a start disposes it.
        /// </summary>
        private bool _startedUpdating;
        private int _touchEnterHoldTime;
        private int _touchExitHoldTime;
        /// <summary>
        /// Null until StartUpdating finds user settings, and null again after StopUpdating.
        /// </summary>
        private SimpleOneWayBindingContext<AccessTimeContentUpdater, UserSettings> _userSettingsBinding;

        public AccessTimeContentUpdater(Page ownerPage) : base(ownerPage) { }

        public override bool ActiveInNonUseMode => true;

        /* Settings bound to props of this class */

        public AccessMethodType AccessMethodType
        {
            get { return _accessMethodType; }
            // Every setter here and below rebuilds the labels as soon as the value is stored,
            // whoever writes it, so no separate update call is needed after a settings change.
            set
            {
                _accessMethodType = value;
                UpdateButtonLabels();
            }
        }

        public int TouchEnterHoldTime //Touch - on entry
        {
            get { return _touchEnterHoldTime; }
            set
            {
                _touchEnterHoldTime = value;
                UpdateButtonLabels();
            }
        }

        public int TouchExitHoldTime //Touch - on exit
        {
            get { return _touchExitHoldTime; }
            set
            {
                _touchExitHoldTime = value;
                UpdateButtonLabels();
            }
        }

        public int AuditoryTouchHoldTime //Auditory Touch
        {
            get { return _auditoryTouchHoldTime; }
            set
            {
                _auditoryTouchHoldTime = value;
                UpdateButtonLabels();
            }
        }

        public ScanType ScanType
        {
            get { return _scanType; }
            set
            {
                _scanType = value;
                UpdateButtonLabels();
            }
        }

        /// <summary>
        /// Treated as milliseconds, since GetButtonLabel divides the value by 1000 and appends "s";
        /// the other times are handled the same way.
        /// </summary>
        public int AutoScanSpeed //Autoscan
        {
            get { return _autoScanSpeed; }
            set
            {
                _autoScanSpeed = value;
                UpdateButtonLabels();
            }
        }

        public int InverseScanSpeed //Inverse
        {
            get { return _inverseScanSpeed; }
            set
            {
                _inverseScanSpeed = value;
                UpdateButtonLabels();
            }
        }

        public int OneSwitchPauseTime //One switch and scanner switch
        {
            get { return _oneSwitchPauseTime; }
            set
            {
                _oneSwitchPauseTime = value;
                UpdateButtonLabels();
            }
        }

        public int MouseDwellTime //Mouse dwell
        {
            get { return _mouseDwellTime; }
            set
            {
                _mouseDwellTime = value;
                UpdateButtonLabels();
            }
        }

        public int GazeSelectionMinBlinkTime //Gaze
        {
            get { return _gazeSelectionMinBlinkTime; }
            set
            {
                _gazeSelectionMinBlinkTime = value;
                UpdateButtonLabels();
            }
        }

        public int GazeSelectionSwitchPressDuration //Gaze w/ switch
        {
            get { return _gazeSelectionSwitchPressDuration; }
            set
            {
                _gazeSelectionSwitchPressDuration = value;
                UpdateButtonLabels();
            }
        }


        public int GazeSelectionDwellTime //Gaze dwell
        {
            get { return _gazeSelectionDwellTime; }
            set
            {
                _gazeSelectionDwellTime = value;
                UpdateButtonLabels();
            }
        }

        /* /Settings bound to props of this class */

        private static readonly SimpleOneWayBindingDescription<AccessTimeContentUpdater, UserSettings>
            UserSettingsBindingDescription
                = new SimpleOneWayBindingDescription<AccessTimeContentUpdater, UserSettings>
                {
                    {vm => vm.AccessMethodType, m => m.AccessMethodType},
                    {vm => vm.TouchEnterHoldTime, m => m.TouchEnterHoldTime},
                    {vm => vm.TouchExitHoldTime, m => m.TouchExitHoldTime},
                    {vm => vm.AuditoryTouchHoldTime, m => m.AuditoryTouchHoldTime},
                    {vm => vm.ScanType, m => m.ScanningScanType},
                    {vm => vm.AutoScanSpeed, m => m.ScanningAutoscanMoveTime},
                    {vm => vm.InverseScanSpeed, m => m.ScanningInverseMoveTime},
                    {vm => vm.OneSwitchPauseTime, m => m.ScanningOneSwitchPauseTime},
                    {vm => vm.MouseDwellTime, m => m.MouseDwellDwellTime},
                    {vm => vm.GazeSelectionMinBlinkTime, m => m.GazeSelectionMinBlinkTime},
                    {vm => vm.GazeSelectionSwitchPressDuration, m => m.GazeSelectionSwitchPressDuration},
                    {vm => vm.GazeSelectionDwellTime, m => m.GazeSelectionDwellTime},
                };

        /// <summary>
        /// The labels depend on the culture only through Localizer, so a language change needs
        /// nothing more than a rebuild.
        /// </summary>
        public void Localize()
        {
            UpdateButtonLabels();
        }

        /// <summary>
        /// Only a managed dispose releases the binding; when disposing is false this method does
        /// nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) StopUpdating();
        }

        /// <summary>
        /// The flag is set even when no user settings can be reached, so later calls do not retry
        /// the binding until StopUpdating clears it. The labels are rebuilt on every call either
        /// way.
        /// </summary>
        public override void StartUpdating()
        {
            if (!_startedUpdating)
            {
                _startedUpdating = true;

                var userSettings = OwnerPage?.PageSet?.User?.Settings;

                // The description pairs each property here with a UserSettings property, for
                // example AutoScanSpeed with ScanningAutoscanMoveTime and ScanType with
                // ScanningScanType.
                if (userSettings != null)
                    _userSettingsBinding = new SimpleOneWayBindingContext<AccessTimeContentUpdater, UserSettings>(this, userSettings, UserSettingsBindingDescription, true);
            }

            UpdateButtonLabels();
        }

        /// <summary>
        /// Only the binding is released; the button labels keep their last text.
        /// </summary>
        public override void StopUpdating()
        {
            if (_startedUpdating)
            {
                _startedUpdating = false;

                // Uses the null-conditional call because StartUpdating may have set the flag
                // without creating a binding.
                _userSettingsBinding?.Dispose();
                _userSettingsBinding = null;
            }
        }

        /// <summary>
        /// Only buttons whose active content type is AccessTime count as managed.
        /// </summary>
        protected override bool IsManagedButton(Button button) => button.ActiveContentType == ActiveContentType.AccessTime;

        /// <summary>
        /// Returns without changing anything when there are no managed buttons, when content
        /// updates have been cancelled, or when the page set has no user settings. A setter called
        /// in any of those states only stores its value.
        /// </summary>
        private void UpdateButtonLabels()
        {
            if (ManagedButtons == null || ManagedButtons.Count == 0) return;

            if (ContentUpdateCancellationToken.IsCancellationRequested) return;
            
            UserSettings settings = OwnerPage?.PageSet?.User?.Settings;

            if (settings == null) return;

            foreach(var button in ManagedButtons)
            {
                // Each button is labelled in its own language model's culture, so buttons on the
                // same page can show different languages.
                button.CurrentLabel = GetButtonLabel(settings, button.LanguageModel.CultureInfo);
            }            
        }

        /// <summary>
        /// Gets the method's name key from the settings and picks the timing property that matches
        /// the method, and the sub-mode for scanning and gaze. It then fills the localized
        /// SetAccessTimeDescriptionFormat with the localized name and the time in seconds.
        /// </summary>
        private string GetButtonLabel(UserSettings settings, CultureInfo localizationCulture)
        {
            string accessMethodName = SetAccessTime.GetAccessMethodTimeNameKey(settings);

            // With no name key the label is empty, and no time is chosen.
            if (string.IsNullOrEmpty(accessMethodName)) return string.Empty;

            int accessTime = 0;

            switch (settings.AccessMethodType)
            {
                // Touch, two-switch scanning and any gaze method not listed leave accessTime at 0,
                // shown as "0.0s".
                case AccessMethodType.Touch:
                    break;
                case AccessMethodType.TouchEnter:
                    accessTime = TouchEnterHoldTime;
                    break;
                case AccessMethodType.TouchExit:
                    accessTime = TouchExitHoldTime;
                    break;
                case AccessMethodType.MouseDwell:
                    accessTime = MouseDwellTime;
                    break;
                // Scanning picks its time by scan type, and both one-switch variants share
                // OneSwitchPauseTime.
                case AccessMethodType.Scanning:
                    switch (settings.ScanningScanType)
                    {
                        case ScanType.AutoScan:
                            accessTime = AutoScanSpeed;
                            break;
                        case ScanType.TwoSwitch:
                            break;
                        case ScanType.OneSwitch:
                        case ScanType.OneSwitchDwell:
                            accessTime = OneSwitchPauseTime;
                            break;
                        case ScanType.Inverse:
                            accessTime = InverseScanSpeed;
                            break;
                    }
                    break;
                case AccessMethodType.GazeSelection:
                    // Gaze picks its time by activation method; an activation method not listed
                    // keeps the time at 0.
                    var gazeSelectionActivationMethod = settings.GazeSelectionActivationMethod;
                    switch (gazeSelectionActivationMethod)
                    {
                        case GazeSelectionActivationMethod.Dwell:
                            accessTime = GazeSelectionDwellTime;
                            break;
                        case GazeSelectionActivationMethod.Switch:
                            accessTime = GazeSelectionSwitchPressDuration;
                            break;
                        case GazeSelectionActivationMethod.Blink:
                            accessTime = GazeSelectionMinBlinkTime;
                            break;
                    }
                    break;
                case AccessMethodType.AuditoryTouch:
                    accessTime = AuditoryTouchHoldTime;
                    break;
            }

            // Divides the milliseconds by 1000 and shows one decimal: for example, 1500 becomes
            // 1.5f and then "1.5s". The interpolated number uses the current culture rather than
            // localizationCulture, so its decimal separator follows the thread's culture.
            return string.Format(
                Localizer.Instance.Localize("SetAccessTimeDescriptionFormat", localizationCulture),
                Localizer.Instance.Localize(accessMethodName, localizationCulture),
                $"{accessTime/1000f:F1}s");
        }
    }
}
