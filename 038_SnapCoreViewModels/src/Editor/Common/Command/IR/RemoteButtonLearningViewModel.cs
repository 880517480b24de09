/*
 * Drives a modal that records an infrared remote signal, lets the user replay it as a test, and
 * returns it on Done. RecordCommand starts learning through the resolved IIrHandler. The handler's
 * events then move LearningStatus through press and release prompts to a final outcome, and
 * HandleLearningComplete fetches the signal into LearnedData. LearningStatus is the shared state:
 * its setter re-notifies the recording flags, status label, color and the commands whose
 * availability depends on it. On the PC eye-gaze hardware type, a connected eye tracker is
 * switched off while recording and switched back on when learning ends or the modal closes, and a
 * background license check decides whether recording is allowed.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Converters;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Briteza.HardwareInfo;
using Briteza.IrAbstractionComponent.IrHandler;
using Briteza.IrAbstractionComponent.SignalLearning;
using Briteza.IrAbstractionComponent.SignalSending;
using Microsoft.Extensions.Logging;

namespace Snap.Core.ViewModels.Editor.Common.Command.IR
{
    public class RemoteButtonLearningViewModel : ModalViewModel
    {
        /// <summary>
        /// Resolved in the field initializer, so it already exists when the constructor's
        /// FireAndForget call and the handlers use it.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<RemoteButtonLearningViewModel>>();
        private readonly IHardwareInfo _hardwareInfo;
        private string _learnedData;
        private UiLearningStatus _learningStatus;
        private readonly IIrHandler _irHandler;
        private readonly IMvxValueConverter _learningStatusConverter;
        private IEyeControlWrapper _eyeControlWrapper;
        /// <summary>
        /// Set by RecordCommand when it disabled the tracker. Whichever of HandleLearningComplete
        /// or OnClosing runs first re-enables the tracker and clears this flag, so it is turned
        /// back on once.
        /// </summary>
        private bool _eyeTrackerWasConnected;
        private string _learningErrorDetails;
        private bool _isLicensed;
        /// <summary>
        /// True only after a learn attempt in this modal reported success. RecordCommand clears it
        /// and DoneCommand requires it, so data passed in as previouslyLearnedData cannot be
        /// confirmed with Done on its own.
        /// </summary>
        private bool _hasRecordedSuccessfully;
        /// <summary>
        /// Resolved on first use only. RecordCommand reads it only on the PC eye-gaze hardware
        /// type, and the other uses depend on _eyeTrackerWasConnected, so other hardware never
        /// resolves it.
        /// </summary>
        private IEyeControlWrapper EyeControlWrapper => _eyeControlWrapper ??= CoreIoc.Provider.Resolve<IEyeControlWrapper>();


        public RemoteButtonLearningViewModel(Action<ModalResult> resultAction, string previouslyLearnedData = null) : base(resultAction)
        {
            _hardwareInfo = CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo();
            HardwareType = _hardwareInfo.HardwareType;

            _learningStatusConverter = new RemoteLearningStatusValueConverter();
            LearningStatus = UiLearningStatus.None;
            // Must come before Localize, because InitializeInstructionsText reads LearnedData once
            // to choose between record and re-record wording.
            LearnedData = previouslyLearnedData;
            Localize();

            _irHandler = CoreIoc.Provider.Resolve<IIrHandler>();
            // Each subscription here has a matching unsubscribe in OnClosing.
            _irHandler.OnLearningSucceeded += OnLearningSucceeded;
            _irHandler.OnLearningFailed += OnLearningFailed;
            _irHandler.OnLearningTimedOut += OnLearningTimedOut;
            _irHandler.OnReadyForButtonPress += OnLearningReadyForButtonPress;
            _irHandler.OnReadyForButtonRelease += OnLearningReadyForButtonRelease;
            // Not awaited. _isLicensed starts false, so RecordCommand stays unavailable until this
            // check sets IsLicensed.
            InitializeLicense().FireAndForget(_logger);
        }

        public HardwareType HardwareType { get; }

        public string LearnedData
        {
            get => _learnedData;
            // Also notifies the commands and record label computed from LearnedData so bound
            // controls refresh. An unchanged value raises nothing.
            private set
            {
                if (string.Equals(_learnedData, value)) return;
                _learnedData = value;
                RaisePropertyChanged(() => DoneCommand);
                RaisePropertyChanged(() => TestCommand);
                RaisePropertyChanged(() => RecordButtonLabel);
                RaisePropertyChanged(() => LearnedData);
            }
        }

        public UiLearningStatus LearningStatus
        {
            get => _learningStatus;
            // Every derived flag, label, color and command availability reads this value, so all
            // of them are re-notified. DoneCommand also gets an explicit CanExecuteChanged.
            private set
            {
                if (_learningStatus == value) return;
                _learningStatus = value;
                RaisePropertyChanged(() => IsRecording);
                RaisePropertyChanged(() => DoneCommand);
                RaisePropertyChanged(() => RecordCommand);
                RaisePropertyChanged(() => TestCommand);
                RaisePropertyChanged(() => IsTesting);
                RaisePropertyChanged(() => LearningStatusLabel);
                RaisePropertyChanged(() => StatusColor);
                RaisePropertyChanged(() => LearningStatus);
                DoneCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsLicensed
        {
            get => _isLicensed;
            private set
            {
                if (_isLicensed == value) return;
                _isLicensed = value;
                RaisePropertyChanged(() => RecordCommand);
                RaisePropertyChanged(() => IsLicensed);
            }
        }

        /// <summary>
        /// DisablingEyeTracker counts as recording, so Record and Done stay unavailable during the
        /// one-second wait before learning starts.
        /// </summary>
        public bool IsRecording => LearningStatus == UiLearningStatus.DisablingEyeTracker ||
                                   LearningStatus == UiLearningStatus.LearningReadyForPress ||
                                   LearningStatus == UiLearningStatus.LearningReadyForPressAndRelease ||
                                   LearningStatus == UiLearningStatus.LearningReadyForRelease;
        public bool IsTesting => LearningStatus == UiLearningStatus.SendingTestSignal;

        /// <summary>
        /// Shows the localized status name, a space, then the last error text from Record or Test.
        /// For example, a failed start with message M shows the FailedToStart name followed by "
        /// M". Callers set _learningErrorDetails before changing LearningStatus so the re-notified
        /// label includes the new text.
        /// </summary>
        public string LearningStatusLabel => (_learningStatusConverter?.Convert(LearningStatus, typeof(string), ValueConverterOption.Name, Strings.Culture) as string) + " " + _learningErrorDetails;
        /// <summary>
        /// Red for the five failure states, light green for a successful recording or sent test
        /// signal, and black for idle and in-progress states.
        /// </summary>
        public BritezaColor StatusColor
        {
            get
            {
                switch (LearningStatus)
                {
                    case UiLearningStatus.FailedToStart:
                    case UiLearningStatus.FailedDuringLearn:
                    case UiLearningStatus.TimedOut:
                    case UiLearningStatus.FailedToSendTestSignal:
                    case UiLearningStatus.FailedToLicense:
                        return BritezaColors.Red;
                    case UiLearningStatus.Succeeded:
                    case UiLearningStatus.TestSignalSent:
                        return BritezaColors.LightGreen;
                    default:
                        return BritezaColors.Black;
                }
            }
        }

        /// <summary>
        /// Done needs non-empty data, no recording or test in progress, and a successful recording
        /// in this session. Cancel below has no condition.
        /// </summary>
        public IMvxCommand DoneCommand => Commands.Get(() => { Close(ModalResult.Ok); },
                                                       () => !string.IsNullOrEmpty(LearnedData) && !IsRecording && !IsTesting && _hasRecordedSuccessfully);
        public IMvxCommand CancelCommand => Commands.Get(() => { Close(ModalResult.Cancel); });
        
        public IMvxAsyncCommand RecordCommand => AsyncCommands.Get(async () =>
        {
            // Cleared first so Done stays disabled for the whole new attempt, even when older
            // LearnedData exists.
            _hasRecordedSuccessfully = false;
            // Only the PC eye-gaze hardware type with a connected tracker disables it.
            // Short-circuiting keeps EyeControlWrapper unresolved on other hardware.
            _eyeTrackerWasConnected = HardwareType == HardwareType.TobiiPcEyeGaze && EyeControlWrapper.IsEyeTrackerConnected;
            if (_eyeTrackerWasConnected)
            {
                LearningStatus = UiLearningStatus.DisablingEyeTracker;
                EyeControlWrapper.SetIsEnabled(false);
                // Fixed one-second pause after disabling the tracker, before learning is started.
                await Task.Delay(1000);
            }
            
            // A null result means the start succeeded. A non-null result carries ErrorMessage and
            // sends the FailedToStart outcome through HandleLearningComplete, which also restores
            // the tracker.
            var result = await IrUtilities.TryIrOperation(() => _irHandler.StartSignalLearning());
            _learningErrorDetails = result == null ? string.Empty : result.ErrorMessage;
            if (result != null)
            {
                await HandleLearningComplete(UiLearningStatus.FailedToStart);
            }
            else
            {
                // Hardware for which IsGibbonGazeHardware is true is prompted straight for
                // release, and other hardware for press. Later prompts come from the handler
                // events, and the final outcome comes through OnLearningSucceeded,
                // OnLearningFailed or OnLearningTimedOut.
                LearningStatus = _hardwareInfo.IsGibbonGazeHardware() ? UiLearningStatus.LearningReadyForRelease : UiLearningStatus.LearningReadyForPress;
            }
        },
        () => IsLicensed && !IsRecording && !IsTesting);

        /// <summary>
        /// Replays LearnedData, which may be the data passed in rather than a new recording.
        /// </summary>
        public IMvxAsyncCommand TestCommand => AsyncCommands.Get(async () =>
        {
            LearningStatus = UiLearningStatus.SendingTestSignal;
            var result = await IrUtilities.TryIrOperation(() => _irHandler.SendSignal(LearnedData));
            _learningErrorDetails = result == null ? string.Empty : result.ErrorMessage;
            // As with recording, a null result means the send succeeded.
            LearningStatus = result != null ? UiLearningStatus.FailedToSendTestSignal : UiLearningStatus.TestSignalSent;
        },
        () => !string.IsNullOrEmpty(LearnedData) && !IsRecording);

        #region Localized Strings
        private string _pageTitleText;
        public string PageTitleText
        {
            get => _pageTitleText;
            private set
            {
                if (string.Equals(_pageTitleText, value)) return;
                _pageTitleText = value;
                RaisePropertyChanged(() => PageTitleText);
            }
        }

        private string _doneText;
        public string DoneText
        {
            get => _doneText;
            private set
            {
                if (string.Equals(_doneText, value)) return;
                _doneText = value;
                RaisePropertyChanged(() => DoneText);
            }
        }

        private string _cancelButtonLabel;
        public string CancelButtonLabel
        {
            get => _cancelButtonLabel;
            private set
            {
                if (string.Equals(_cancelButtonLabel, value)) return;
                _cancelButtonLabel = value;
                RaisePropertyChanged(() => CancelButtonLabel);
            }
        }

        private string _learnInstructionsText;
        public string LearnInstructionsText
        {
            get => _learnInstructionsText;
            private set
            {
                if (string.Equals(_learnInstructionsText, value)) return;
                _learnInstructionsText = value;
                RaisePropertyChanged(() => LearnInstructionsText);
            }
        }
        
        /// <summary>
        /// Computed rather than stored, and the LearnedData setter raises its change.
        /// </summary>
        public string RecordButtonLabel => string.IsNullOrEmpty(LearnedData) ? Strings.Record : Strings.ReRecord;
        
        private string _testButtonLabel;
        public string TestButtonLabel
        {
            get => _testButtonLabel;
            private set
            {
                if (string.Equals(_testButtonLabel, value)) return;
                _testButtonLabel = value;
                RaisePropertyChanged(() => TestButtonLabel);
            }
        }

        private string _statusLabel;
        public string StatusLabel
        {
            get => _statusLabel;
            private set
            {
                if (string.Equals(_statusLabel, value)) return;
                _statusLabel = value;
                RaisePropertyChanged(() => StatusLabel);
            }
        }
        #endregion Localized Strings

        /// <summary>
        /// The setters skip unchanged values, so calling this again only notifies labels whose text
        /// differs.
        /// </summary>
        public void Localize()
        {
            PageTitleText = Strings.AddLearnedButtonTitle;
            DoneText = Strings.GenericDone;
            CancelButtonLabel = Strings.GenericCancel;
            TestButtonLabel = Strings.Test;
            StatusLabel = Strings.Status;
            //RecordButtonLabel is handled in the binding

            InitializeInstructionsText();
        }

        protected override void OnClosing(ModalResult result)
        {
            // Stops any learning still running without awaiting it. Then it re-enables the tracker
            // if recording disabled it and nothing restored it yet, and detaches the handlers so
            // later IR events no longer reach this view model.
            _irHandler.StopSignalLearning().FireAndForget(_logger);
            if (_eyeTrackerWasConnected)
            {
                EyeControlWrapper.SetIsEnabled(true);
                _eyeTrackerWasConnected = false;
            }
            _irHandler.OnLearningSucceeded -= OnLearningSucceeded;
            _irHandler.OnLearningFailed -= OnLearningFailed;
            _irHandler.OnLearningTimedOut -= OnLearningTimedOut;
            _irHandler.OnReadyForButtonPress -= OnLearningReadyForButtonPress;
            _irHandler.OnReadyForButtonRelease -= OnLearningReadyForButtonRelease;
        }

        /// <summary>
        /// These three pass the final outcome to HandleLearningComplete. As async void handlers,
        /// they hand control back to the raising handler at the first await.
        /// </summary>
        private async void OnLearningSucceeded(object sender, EventArgs e) => await HandleLearningComplete(UiLearningStatus.Succeeded);
        private async void OnLearningFailed(object sender, EventArgs e) => await HandleLearningComplete(UiLearningStatus.FailedDuringLearn);
        private async void OnLearningTimedOut(object sender, EventArgs e) => await HandleLearningComplete(UiLearningStatus.TimedOut);
        /// <summary>
        /// Uses the same press-or-release choice as RecordCommand.
        /// </summary>
        private void OnLearningReadyForButtonPress(object sender, EventArgs e) => LearningStatus = _hardwareInfo.IsGibbonGazeHardware() ? UiLearningStatus.LearningReadyForRelease : UiLearningStatus.LearningReadyForPress;
        private void OnLearningReadyForButtonRelease(object sender, EventArgs e) => LearningStatus = UiLearningStatus.LearningReadyForRelease;

        /// <summary>
        /// Accepts only FailedToStart, FailedDuringLearn, TimedOut and Succeeded, and throws for
        /// any other status.
        /// </summary>
        private async Task HandleLearningComplete(UiLearningStatus learningStatus)
        {
            switch (learningStatus)
            {
                case UiLearningStatus.FailedToStart:
                    _logger.LogInformation("Failed to start IR learning.");
                    break;
                case UiLearningStatus.FailedDuringLearn:
                    _logger.LogInformation("Failed during IR learning.");
                    break;
                case UiLearningStatus.TimedOut:
                    _logger.LogInformation("IR learning timed out");
                    break;
                case UiLearningStatus.Succeeded:
                    // Set before the signal is fetched. The LearningStatus assignment at the end
                    // is what makes Done re-evaluate this flag.
                    _hasRecordedSuccessfully = true;
                    // This call returns a result with Error and Value. An error changes the
                    // outcome to FailedDuringLearn and keeps the earlier LearnedData.
                    var result = await IrUtilities.TryIrOperation(() => _irHandler.GetLearnedSignal());
                    if (result.Error != null)
                    {
                        learningStatus = UiLearningStatus.FailedDuringLearn;
                    }
                    else
                    {
                        LearnedData = result.Value;
                    }

                    // Logs whatever LearnedData now holds: the new signal, or the earlier value
                    // after a failed fetch.
                    _logger.LogInformation("Learned IR data: " + LearnedData);
                    break;
                default:
                    throw new Exception("Unexpected learning status passed to HandleLearningComplete");
            }

            // Restores the tracker and clears the flag so OnClosing does not enable it a second
            // time.
            if (_eyeTrackerWasConnected)
            {
                EyeControlWrapper.SetIsEnabled(true);
                _eyeTrackerWasConnected = false;
            }
            // Assigned last so the re-notified commands, color and label see the updated
            // LearnedData, success flag and error details.
            LearningStatus = learningStatus;
        }

        /// <summary>
        /// Chooses wording by where the device's receiver is described: bottom, top, back, or
        /// generic. This runs only from Localize, so a recording made while the modal is open does
        /// not switch it to the re-record wording. HardwareType.Unknown leaves the text unset without
        /// logging.
        /// </summary>
        private void InitializeInstructionsText()
        {
            // Reflects LearnedData at the time of the call, which in the constructor is
            // previouslyLearnedData.
            var hasLearnedData = !string.IsNullOrEmpty(LearnedData);
            
            switch (HardwareType)
            {
                case HardwareType.Unknown:
                    return;
                case HardwareType.Tablet70In1:
                case HardwareType.Tablet95In1:
                case HardwareType.TabletHybrid:
                case HardwareType.Tablet701:
                    LearnInstructionsText = hasLearnedData?  Strings.RemoteButtonLearnInstructionsRerecordBottom : Strings.RemoteButtonLearnInstructionsRecordBottom;
                    return;
                case HardwareType.TobiiV2:
                case HardwareType.TobiiV3:
                case HardwareType.TobiiV3HC:
                case HardwareType.TobiiV4:
                case HardwareType.TdXpress:
                    LearnInstructionsText = hasLearnedData? Strings.RemoteButtonLearnInstructionsRerecordTop : Strings.RemoteButtonLearnInstructionsRecordTop;
                    return;
                case HardwareType.IOSIPad:
                case HardwareType.Ipad702:
                case HardwareType.MiniPC702:
                case HardwareType.MiniPowerlink702:
                    LearnInstructionsText = hasLearnedData? Strings.RemoteButtonLearnInstructionsRerecordBack : Strings.RemoteButtonLearnInstructionsRecordBack;
                    return;
                case HardwareType.TobiiPcEyeGaze:
                    LearnInstructionsText = hasLearnedData? Strings.RemoteButtonLearnInstructionsRerecordGeneric : Strings.RemoteButtonLearnInstructionsRecordGeneric;
                    return;
                case HardwareType.TobiiPCRemote:
                    LearnInstructionsText = hasLearnedData? Strings.RemoteButtonLearnInstructionsRerecordGeneric : Strings.RemoteButtonLearnInstructionsRecordGeneric;
                    return; 
            }
            // Reached only for hardware types not listed above, since Unknown returned earlier.
            _logger.LogError($"Unhandled device type in RemoteButtonLearningViewModel {HardwareType}");
        }

        /// <summary>
        /// Recording is blocked only when a licensing client exists, the hardware is Peltemex
        /// hardware, the service is installed, and the RemoteIr option is absent. Every other path
        /// counts as licensed.
        /// </summary>
        private async Task InitializeLicense()
        {
            // TryResolve leaves client null when no licensing client is registered.
            CoreIoc.Provider.TryResolve<IHardwareLicensingServiceClient>(out var client);
            if (client == null)
            {
                IsLicensed = true;
                return;
            }

            if (!_hardwareInfo.IsTobiiPeltemexHardware())
            {
                IsLicensed = true;
                return;
            }

            if (!await client.IsServiceInstalledAsync())
            {
                IsLicensed = true;
                return;
            }

            var licenseOptions = await client.GetLicensedOptionsAsync();
            // Flags check, where only the absence of the IR option blocks recording.
            if (!licenseOptions.HasFlag(SnapHardwareLicensedOptions.IR))
            {
                IsLicensed = false;
                // Also puts the status into FailedToLicense, which StatusColor shows in red.
                LearningStatus = UiLearningStatus.FailedToLicense;
                return;
            }

            IsLicensed = true;
        }
    }
}
