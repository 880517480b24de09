/*
 * Handles presses of off-screen adaptive buttons for a page set: two configurable command slots,
 * volume up and down, and a menu toggle. A press may first play an accessibility selection sound.
 * It then adjusts device volume on a worker task, toggles the eye gaze menu, or runs the slot's
 * command list through the page set's command processor, logging each activation to analytics
 * without waiting. The enabled, pause-accessible and feedback-sound queries answer per button from
 * the same page set state, and a button is enabled only under gaze selection access.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Commands;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.MixPanel;
using Snap.Core.Utilities;
using Briteza.Access;
using Briteza.AccessIt;

namespace Snap.Core.Services.Impl
{
    public class SnapOffscreenButtonHandler : OffscreenButtonHandler
    {
        public SnapOffscreenButtonHandler(
            ILogger<SnapOffscreenButtonHandler> logger,
            IMixPanelService mixPanelService,
            IVolumeService volumeService,
            IGlobalSettings globalSettings,
            IAccessibilityCueService accessibilityCueService)
        {
            _logger = logger;
            _mixPanelService = mixPanelService;
            _globalSettings = globalSettings;
            _volumeService = volumeService;
            _accessibilityCueService = accessibilityCueService;
        }

        protected override void OnAccessibleOffscreenButton(PageSet pageset, OffscreenButton button)
        {
            // A missing page set, user or settings counts as feedback sound off.
            var playSelectionFeedbackSound = pageset?.User?.Settings?.GetSelectionFeedbackSound() ?? false;
            if (playSelectionFeedbackSound)
            {
                if (PlaySelectionFeedbackSound(button))
                    _accessibilityCueService.PlayAccessibilitySelectionSound();
            }

            ObservableCollection<CommandHandler> commands = null;
            switch (button)
            {
                case OffscreenButton.Command1:
                    commands = pageset?.OffscreenButton1Commands;
                    break;
                case OffscreenButton.Command2:
                    commands = pageset?.OffscreenButton2Commands;
                    break;
                case OffscreenButton.VolumeDown:
                    // Volume changes run on the thread pool and are not awaited, so the press
                    // returns at once.
                    Task.Run(() => { BumpVolumeAsync(_volumeService, false); });
                    _mixPanelService.TrackEventAsync(MixPanelEvents.AdaptiveButtonActivated,
                        new Dictionary<string, object>
                        {
                            ["actions"] = new List<string> {"Volume Down"},
                            ["number_of_actions"] = 1
                        }).FireAndForget(_logger);
                    // Volume and menu buttons return here and never reach the command processor
                    // below.
                    return;
                case OffscreenButton.VolumeUp:
                    Task.Run(() => { BumpVolumeAsync(_volumeService, true); });

                    _mixPanelService.TrackEventAsync(
                        MixPanelEvents.AdaptiveButtonActivated,
                        new Dictionary<string, object>
                        {
                            ["actions"] = new List<string> {"Volume Up"},
                            ["number_of_actions"] = 1
                        }).FireAndForget(_logger);
                    return;
                case OffscreenButton.Menu:
                    pageset?.ToggleEyeGazeMenuCommand.Execute(null);
                    return;
            }

            // An empty or missing slot does nothing and logs no analytics event.
            if ((commands == null) || (commands.Count == 0))
                return;

            // Command names are localized with the fixed en-US culture, so analytics records the
            // same action names whatever the user's language.
            _mixPanelService.TrackEventAsync(
                    MixPanelEvents.AdaptiveButtonActivated,
                    new Dictionary<string, object>
                    {
                        ["actions"] = commands
                            .Select(c => Localizer.Instance.Localize(c.NameKey, CultureInfo.GetCultureInfo("en-US"))),
                        ["number_of_actions"] = commands.Count
                    })
                .FireAndForget(_logger);
            // Commands run against the page the navigator currently shows; a non-null commands
            // list came from pageset, so pageset is non-null here.
            pageset.CommandProcessor.ProcessCommands(commands, pageset, pageset.Navigator.CurrentPage);
        }

        protected override bool OnIsButtonEnabled(PageSet pageset, OffscreenButton button)
        {
            // pageset is dereferenced directly, so it must not be null here; every enabled case
            // also requires gaze selection as the access method.
            var eyeScrolling = pageset.User?.AccessMethodType == AccessMethodType.GazeSelection;
            var eyeGazeMenuAvailable = pageset.ToggleEyeGazeMenuCommand != null &&
                                       pageset.ToggleEyeGazeMenuCommand.CanExecute(null);
            switch (button)
            {
                case OffscreenButton.Command1:
                    // ?.Count > 0 is false when the list is null, so a slot with no list is
                    // disabled.
                    return eyeScrolling && (pageset.OffscreenButton1Commands?.Count > 0);
                case OffscreenButton.Command2:
                    return eyeScrolling && (pageset.OffscreenButton2Commands?.Count > 0);
                case OffscreenButton.VolumeDown:
                case OffscreenButton.VolumeUp:
                    return eyeScrolling && _globalSettings.AdaptiveVolumeButtonsEnabled;
                case OffscreenButton.Menu:
                    return eyeScrolling && eyeGazeMenuAvailable;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Command slots are pause-accessible only when their list holds a PauseAccessMethod
        /// command; the menu always is, and volume buttons never are.
        /// </summary>
        protected override bool OnIsButtonPauseAccessible(PageSet pageset, OffscreenButton button)
        {
            switch (button)
            {
                case OffscreenButton.Command1:
                    return HasPauseAction(pageset?.OffscreenButton1Commands);
                case OffscreenButton.Command2:
                    return HasPauseAction(pageset?.OffscreenButton2Commands);
                case OffscreenButton.VolumeDown:
                case OffscreenButton.VolumeUp:
                    return false;
                case OffscreenButton.Menu:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The cue is skipped for volume buttons and for slots whose commands make their own sound;
        /// the menu always gets it.
        /// </summary>
        protected override bool OnPlaySelectionFeedbackSound(PageSet pageset, OffscreenButton button)
        {
            switch (button)
            {
                case OffscreenButton.Command1:
                    return ShouldPlaySelectionFeedbackSound(pageset?.OffscreenButton1Commands);
                case OffscreenButton.Command2:
                    return ShouldPlaySelectionFeedbackSound(pageset?.OffscreenButton2Commands);
                case OffscreenButton.VolumeDown:
                case OffscreenButton.VolumeUp:
                    return false;
                case OffscreenButton.Menu:
                    return true;
                default:
                    return false;
            }
        }

        static bool HasPauseAction(ObservableCollection<CommandHandler> commands)
        {
            return commands != null && commands.Any(c => c is PauseAccessMethod);
        }

        /// <summary>
        /// The first command that reports it will produce sound makes the result false; an empty
        /// list gives true. The list must be non-null.
        /// </summary>
        static bool ShouldPlaySelectionFeedbackSound(ObservableCollection<CommandHandler> commands)
        {
            // check if any command's feedback sound will overlap with the accessibility cues
            foreach (var command in commands)
            {
                if (command.WillProduceSound(null))
                    return false;
            }

            return true;
        }

        static void BumpVolumeAsync(IVolumeService volumeService, bool up)
        {
            // The target device is the current user's speech output device; with no user or
            // setting an empty id is passed to the volume service.
            var deviceId = CoreIoc.Provider.Resolve<IUserService>().CurrentUser?.Settings?.SpeechOutputDeviceId ?? string.Empty;
            var systemDeviceVolume = volumeService.GetDeviceVolume(deviceId);
            var effectiveDeviceVolume = systemDeviceVolume;
            // Volume is on a 0 to 1 scale and moves by 0.1, clamped at the ends: 0.95 up becomes
            // 1.0, and 1.0 up stays 1.0.
            if (up)
            {
                if (systemDeviceVolume < 1)
                {
                    const float tenPercent = 0.1f;
                    effectiveDeviceVolume = systemDeviceVolume + tenPercent;
                    if (effectiveDeviceVolume > 1)
                        effectiveDeviceVolume = 1;
                }
            }
            else
            {
                if (systemDeviceVolume > 0)
                {
                    const float tenPercent = 0.1f;
                    effectiveDeviceVolume = systemDeviceVolume - tenPercent;
                    if (effectiveDeviceVolume < 0)
                        effectiveDeviceVolume = 0;
                }
            }

            var diffDeviceVolume = effectiveDeviceVolume - systemDeviceVolume;
            const double deviceVolumeEpsilon = 0.0099;
            // Changes of 0.0099 or less are ignored: 0.005 down clamps to 0, a change of only
            // 0.005, so nothing is written. Unmuting first makes an applied change audible even if
            // the device was muted.
            if (System.Math.Abs(diffDeviceVolume) > deviceVolumeEpsilon)
            {
                volumeService.SetDeviceMute(deviceId, false);
                volumeService.SetDeviceVolume(deviceId, effectiveDeviceVolume);
            }
        }

        readonly IAccessibilityCueService _accessibilityCueService;
        readonly ILogger _logger;
        readonly IGlobalSettings _globalSettings;
        readonly IMixPanelService _mixPanelService;
        readonly IVolumeService _volumeService;
    }
}
