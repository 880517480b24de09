/*
 * Sets the timing value of the user's currently selected access method to one stored millisecond
 * value. Execute reads the page set user's settings and switches on AccessMethodType. A private
 * setter then writes the field for that method, or for scanning and gaze the field for the current
 * scan type or activation method, and saves the settings with their children.
 * GetAccessMethodTimeNameKey picks the localization key naming that timing, which the
 * auto-populate label uses. GetAccessMethodTimePresets picks the matching preset set through the
 * same branching. AccessTimeMs is the only parameter copied and compared.
 */
using System.Globalization;

using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.LanguageModel.Core;

using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Locale;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.SetAccessTimeCmdNameKey), nameof(Strings.SetAccessTimeCmdDescKey), CommandCategoryType.AccessMethod)]
    public class SetAccessTime : CommandHandler<IPageSet>, IButtonAutoPopulator
    {
        /// <summary>
        /// Stored in milliseconds. The label divides by 1000 to show seconds.
        /// </summary>
        private int _accessTimeMs;

        public int AccessTimeMs
        {
            get => _accessTimeMs;
            set
            {
                if (_accessTimeMs == value) return;

                _accessTimeMs = value;
                OnPropertyChanged(nameof(AccessTimeMs));
            }
        }

        public override bool ExtendsVisitMode => false;

        public override bool ParticipatesInVisitMode => true;

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            return null;
        }

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            // This default is kept when the page set, user or settings are missing.
            var accessTimeNameKey = "AccessTime";

            var userSettings = pageSet?.User?.Settings;
            if (userSettings != null)
            {
                accessTimeNameKey = GetAccessMethodTimeNameKey(userSettings);
            }

            // For example, 1500 ms under mouse dwell gives the localized "DwellTime" name and
            // "1.5s", placed by the localized format string. The seconds text uses the current
            // culture, not languageModel's culture.
            return string.Format(Localizer.Instance.Localize("SetAccessTimeButtonLabelFormat", languageModel.CultureInfo),
                Localizer.Instance.Localize(accessTimeNameKey, languageModel.CultureInfo),
                $"{(AccessTimeMs / 1000f):F1}s");
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (dstCommandHandler is SetAccessTime setAccessTimeCommand)
            {
                setAccessTimeCommand.AccessTimeMs = AccessTimeMs;
            }
        }

        public override bool Equals(CommandHandler other)
        {
            if (other is SetAccessTime setAccessTimeCommand)
            {
                return setAccessTimeCommand.AccessTimeMs == AccessTimeMs;
            }

            return false;
        }

        public override void Execute(IPageSet pageSet)
        {
            // A missing page set, user or settings means nothing is written or saved.
            var userSettings = pageSet?.User?.Settings;
            if (userSettings == null)
                return;

            // Access method types not listed here leave the settings untouched and unsaved.
            switch (userSettings.AccessMethodType)
            {
                case AccessMethodType.GazeSelection:
                    SetGazeSelectionAccessTime(userSettings, AccessTimeMs);
                    break;
                case AccessMethodType.MouseDwell:
                    SetMouseDwellAccessTime(userSettings, AccessTimeMs);
                    break;
                case AccessMethodType.Scanning:
                    SetScanningAccessTime(userSettings, AccessTimeMs);
                    break;
                case AccessMethodType.TouchEnter:
                    SetTouchEnterAccessTime(userSettings, AccessTimeMs);
                    break;
                case AccessMethodType.TouchExit:
                    SetTouchExitAccessTime(userSettings, AccessTimeMs);
                    break;
                case AccessMethodType.AuditoryTouch:
                    SetAuditoryTouchAccessTime(userSettings, AccessTimeMs);
                    break;
            }
        }

        /// <summary>
        /// Follows the same branching as GetAccessMethodTimeNameKey. userSettings is dereferenced
        /// without a null check. Any method, scan type or gaze activation not matched below ends at
        /// TouchExitHoldTime.
        /// </summary>
        public static AccessMethodTimePresets GetAccessMethodTimePresets(UserSettings userSettings)
        {
            switch (userSettings.AccessMethodType)
            {
                case AccessMethodType.TouchEnter:
                    return AccessMethodTimePresets.TouchEnterHoldTime;
                case AccessMethodType.TouchExit:
                    return AccessMethodTimePresets.TouchExitHoldTime;
                case AccessMethodType.MouseDwell:
                    return AccessMethodTimePresets.MouseDwellTime;
                case AccessMethodType.Scanning:
                    var scanType = userSettings.ScanningScanType;
                    // A scan type with no case breaks out to the fallback at the end.
                    switch (scanType)
                    {
                        case ScanType.AutoScan:
                            return AccessMethodTimePresets.AutoScanSpeed;
                        case ScanType.OneSwitch:
                        case ScanType.OneSwitchDwell:
                            return AccessMethodTimePresets.OneSwitchScanPauseTime;
                        case ScanType.Inverse:
                            return AccessMethodTimePresets.InverseScanSpeed;
                        default:
                            break;
                    }
                    break;
                case AccessMethodType.GazeSelection:
                    var gazeActivationMethod = userSettings.GazeSelectionActivationMethod;
                    // A gaze activation method with no case also falls through to the fallback.
                    switch (gazeActivationMethod)
                    {
                        case GazeSelectionActivationMethod.Dwell:
                            return AccessMethodTimePresets.GazeDwellTime;
                        case GazeSelectionActivationMethod.Switch:
                            return AccessMethodTimePresets.GazeSwitchPressTime;
                        case GazeSelectionActivationMethod.Blink:
                            return AccessMethodTimePresets.GazeMinBlinkTime;
                    }
                    break;
                case AccessMethodType.AuditoryTouch:
                    return AccessMethodTimePresets.AuditoryTouchHoldTime;
            }

            // Fallback shared by unmatched access methods and unmatched sub-types.
            return AccessMethodTimePresets.TouchExitHoldTime;
        }

        /// <summary>
        /// Returns a localization key, not display text. TouchEnter, TouchExit and AuditoryTouch
        /// share "HoldTime", and Inverse scanning uses "Speed". Any unmatched combination gives
        /// "AccessTime", which is the same default the label starts from.
        /// </summary>
        public static string GetAccessMethodTimeNameKey(UserSettings userSettings)
        {
            switch (userSettings.AccessMethodType)
            {
                case AccessMethodType.TouchEnter:
                case AccessMethodType.TouchExit:
                case AccessMethodType.AuditoryTouch:
                    return "HoldTime";
                case AccessMethodType.MouseDwell:
                    return "DwellTime";
                case AccessMethodType.Scanning:
                    var scanType = userSettings.ScanningScanType;
                    switch (scanType)
                    {
                        case ScanType.AutoScan:
                            return "AutoscanSpeed";
                        case ScanType.OneSwitch:
                        case ScanType.OneSwitchDwell:
                            return "OneSwitchPauseTime";
                        case ScanType.Inverse:
                            return "Speed";
                        default:
                            break;
                    }
                    break;
                case AccessMethodType.GazeSelection:
                    var gazeActivationMethod = userSettings.GazeSelectionActivationMethod;
                    switch (gazeActivationMethod)
                    {
                        case GazeSelectionActivationMethod.Dwell:
                            return "DwellTime";
                        case GazeSelectionActivationMethod.Switch:
                            return "SwitchPressDurationTitle";
                        case GazeSelectionActivationMethod.Blink:
                            return "MinimumBlinkDuration";
                    }
                    break;
            }

            return "AccessTime";
        }

        /// <summary>
        /// Each setter writes one field and saves at once with children, so the change persists
        /// without any further call.
        /// </summary>
        private static void SetTouchEnterAccessTime(UserSettings userSettings, int accessTimeMs)
        {
            userSettings.TouchEnterHoldTime = accessTimeMs;
            userSettings.Save(bSaveChildren: true);
        }

        private static void SetTouchExitAccessTime(UserSettings userSettings, int accessTimeMs)
        {
            userSettings.TouchExitHoldTime = accessTimeMs;
            userSettings.Save(bSaveChildren: true);
        }

        private static void SetAuditoryTouchAccessTime(UserSettings userSettings, int accessTimeMs)
        {
            userSettings.AuditoryTouchHoldTime = accessTimeMs;
            userSettings.Save(bSaveChildren: true);
        }

        /// <summary>
        /// Only the field for the current scan type is written. Because each save sits inside its
        /// case, an unmatched scan type writes nothing and saves nothing.
        /// </summary>
        private static void SetScanningAccessTime(UserSettings userSettings, int accessTimeMs)
        {
            switch (userSettings.ScanningScanType)
            {
                case ScanType.AutoScan:
                    userSettings.ScanningAutoscanMoveTime = accessTimeMs;
                    userSettings.Save(bSaveChildren: true);
                    break;
                case ScanType.OneSwitchDwell:
                case ScanType.OneSwitch:
                    userSettings.ScanningOneSwitchPauseTime = accessTimeMs;
                    userSettings.Save(bSaveChildren: true);
                    break;
                case ScanType.Inverse:
                    userSettings.ScanningInverseMoveTime = accessTimeMs;
                    userSettings.Save(bSaveChildren: true);
                    break;
            }
        }

        private static void SetMouseDwellAccessTime(UserSettings userSettings, int accessTimeMs)
        {
            userSettings.MouseDwellDwellTime = accessTimeMs;
            userSettings.Save(bSaveChildren: true);
        }

        /// <summary>
        /// Same pattern keyed by the gaze activation method: an unmatched method writes and saves
        /// nothing.
        /// </summary>
        private static void SetGazeSelectionAccessTime(UserSettings userSettings, int accessTimeMs)
        {
            switch (userSettings.GazeSelectionActivationMethod)
            {
                case GazeSelectionActivationMethod.Dwell:
                    userSettings.GazeSelectionDwellTime = accessTimeMs;
                    userSettings.Save(bSaveChildren: true);
                    break;
                case GazeSelectionActivationMethod.Switch:
                    userSettings.GazeSelectionSwitchPressDuration = accessTimeMs;
                    userSettings.Save(bSaveChildren: true);
                    break;
                case GazeSelectionActivationMethod.Blink:
                    userSettings.GazeSelectionMinBlinkTime = accessTimeMs;
                    userSettings.Save(bSaveChildren: true);
                    break;
            }
        }
    }
}
