/*
 * Collects free-text feedback about an image whose symbol colours were replaced. It uploads that
 * text through QuadaDorApi.UploadFeedbackAsync, together with application, device, locale and
 * page-set details. A private State value gates sending: CanSend allows it only from Idle or Error
 * with non-blank text, and SendFeedbackAsync moves to Sending and then to Sent or Error. Both
 * FeedbackText and Status notify the send command when they change, and during the upload a
 * UITimer cycles dots after the sending text. A successful send sets Finished, which relabels the
 * cancel button as Close and makes OnCancel report Ok instead of Cancel.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels;
using Briteza.Device;
using Briteza.SymbolColoring.Json;
using MvvmCross.Commands;

namespace Snap.Core.ViewModels.Common
{
    public class ColorReplacementFeedbackDialogViewModel : ModalViewModel, ILocalizable
    {
        /// <summary>
        /// Shared by all instances: indented output plus the symbol-colour converters. It is used
        /// both for the colour lists inside FeedbackColorData and for serializing FeedbackColorData
        /// itself.
        /// </summary>
        private static readonly JsonSerializerOptions SerializerOptions = JsonSerializerOptionsExtensions.AddSymbolColorConverters(new JsonSerializerOptions { WriteIndented = true });

        /// <summary>
        /// These services are resolved from the container while each instance is constructed.
        /// </summary>
        private readonly IResourceService ResourceService = CoreIoc.Provider.Resolve<IResourceService>();
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<ColorReplacementFeedbackDialogViewModel>>();
        private readonly IWebConnectionStatusService WebConnectionStatusService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>();
        private readonly IUserService UserService = CoreIoc.Provider.Resolve<IUserService>();
        private readonly IApplicationInfo AppInfo = CoreIoc.Provider.Resolve<IApplicationInfo>();
        private readonly IDevice Device = CoreIoc.Provider.Resolve<IDevice>();
        /// <summary>
        /// Hardware info is fetched once here and reused for every send from this dialog.
        /// </summary>
        private readonly Briteza.HardwareInfo.IHardwareInfo HardwareInfo = CoreIoc.Provider.Resolve<Briteza.HardwareInfo.IHardwareInfoProvider>().GetHardwareInfo();

        private string _feedbackText;
        private QuadaDorApi _quadaDorApi;
        private State _state;

        private IBritezaImage _statusImage;
        private string _titleText;
        private string _descriptionText;
        private string _sendText;
        private string _cancelText;
        private string _statusText;
        private bool _showStatus;
        private bool _finished;

        public ColorReplacementFeedbackDialogViewModel(IBritezaImage image, bool firstUse,
            Action<ModalResult> resultAction) : base(resultAction)
        {
            PreviewImage = image;
            FirstUse = firstUse;
            CheckmarkImage = ResourceService.GetImage("checkmark_teal.emf");
            TitleImage = ResourceService.GetImage("send_feedback.emf");
            Localize();
        }

        /// <summary>
        /// Resolved on first access, which happens only inside the upload task.
        /// </summary>
        private QuadaDorApi QuadaDorApi => _quadaDorApi ?? (_quadaDorApi = CoreIoc.Provider.Resolve<QuadaDorApi>());

        public IBritezaImage PreviewImage { get; }

        public IBritezaImage TitleImage { get; }

        private IBritezaImage CheckmarkImage { get; }

        /// <summary>
        /// Decides in Localize whether the extra first-use sentence is added.
        /// </summary>
        private bool FirstUse { get; }

        public IBritezaImage StatusImage
        {
            get => _statusImage;
            private set
            {
                if (Equals(_statusImage, value))
                {
                    return;
                }

                _statusImage = value;
                RaisePropertyChanged(() => StatusImage);
            }
        }

        public string TitleText
        {
            get => _titleText;
            private set
            {
                if (string.Equals(_titleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _titleText = value;
                RaisePropertyChanged(() => TitleText);
            }
        }

        public string DescriptionText
        {
            get => _descriptionText;
            private set
            {
                if (string.Equals(_descriptionText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _descriptionText = value;
                RaisePropertyChanged(() => DescriptionText);
            }
        }

        public string SendText
        {
            get => _sendText;
            private set
            {
                if (string.Equals(_sendText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _sendText = value;
                RaisePropertyChanged(() => SendText);
            }
        }

        public string CancelText
        {
            get => _cancelText;
            private set
            {
                if (string.Equals(_cancelText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cancelText = value;
                RaisePropertyChanged(() => CancelText);
            }
        }

        public string StatusText
        {
            get => _statusText;
            private set
            {
                if (string.Equals(_statusText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _statusText = value;
                RaisePropertyChanged(() => StatusText);
            }
        }

        public bool ShowStatus
        {
            get => _showStatus;
            private set
            {
                if (_showStatus == value)
                {
                    return;
                }

                _showStatus = value;
                RaisePropertyChanged(() => ShowStatus);
            }
        }

        public bool Finished
        {
            get => _finished;
            private set
            {
                if (_finished == value)
                {
                    return;
                }

                _finished = value;
                // Also raises CancelCommand, so the view reads the cancel binding again once the
                // dialog has finished.
                RaisePropertyChanged(() => CancelCommand);
                RaisePropertyChanged(() => Finished);
            }
        }

        /// <summary>
        /// A fixed limit that the view can bind to.
        /// </summary>
        public int MaxFeedbackLength => 5000;

        public IMvxCommand SendCommand => Commands.Get(OnSend, CanSend);

        public IMvxCommand CancelCommand => Commands.Get(OnCancel);

        public string FeedbackText
        {
            get => _feedbackText;
            set
            {
                if (string.Equals(_feedbackText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _feedbackText = value;
                // CanSend depends on the text, so the send command's can-execute state is
                // refreshed on every edit. For example, typing the first non-blank character
                // enables sending.
                RaisePropertyChanged(() => SendCommand);
                RaisePropertyChanged(() => FeedbackText);
                SendCommand.RaiseCanExecuteChanged();
            }
        }

        private State Status
        {
            get => _state;
            set
            {
                if (_state == value)
                {
                    return;
                }

                _state = value;
                // The same refresh as for FeedbackText, because CanSend also depends on the state.
                RaisePropertyChanged(() => SendCommand);
                RaisePropertyChanged(() => Status);
                SendCommand.RaiseCanExecuteChanged();
            }
        }

        #region LocalizableViewModel Members
        public void Localize()
        {
            TitleText = Strings.SendSymbolFeedback;
            SendText = Strings.Send;
            CancelText = Strings.GenericCancel;

            var sb = new StringBuilder();
            sb.Append(Strings.ColorReplacementFeedbackDescription);

            if (FirstUse)
            {
                // Joined to the description with a space on the same line. AppendLine then ends
                // the text with a line break, which appears only in the first-use case.
                sb.AppendLine(" " + Strings.ColorReplacementFeedbackDescriptionTrail);
            }

            DescriptionText = sb.ToString();
        }
        #endregion

        public void OnSend()
        {
            // Checked again because this public method can be called without going through the
            // command's can-execute.
            if (!CanSend())
            {
                return;
            }

            // Without a connection, a notification is queued and the state stays as it was, so the
            // user can send again later.
            if (!WebConnectionStatusService.IsWebConnectionAvailable())
            {
                CoreIoc.Provider.Resolve<IUINotificationPublishingService>().QueueNotification(
                    UINotification.Create(Strings.SendFeedbackErrorNoConnection));
                return;
            }

            // Not awaited; the task is passed to FireAndForget along with the logger, and every
            // status change happens inside SendFeedbackAsync.
            SendFeedbackAsync().FireAndForget(_logger);
        }

        public bool CanSend()
        {
            // Sending blocks a second upload while one is running, Sent blocks resending, and
            // Error allows a retry. Text made only of whitespace, such as "   ", never enables
            // sending.
            return !string.IsNullOrWhiteSpace(FeedbackText) && (Status == State.Idle || Status == State.Error);
        }

        public void OnCancel()
        {
            // Ok tells the caller that feedback was sent. Closing before a successful send,
            // including after an error, reports Cancel.
            Close(Finished ? ModalResult.Ok : ModalResult.Cancel);
        }

        private async Task SendFeedbackAsync()
        {
            // The status area is set up before the first await, so the sending text appears at
            // once, without dots.
            ShowStatus = true;
            StatusText = Strings.SendingFeedback;
            StatusImage = null;
            Status = State.Sending;

            int statusCounter = 0;
            var uiDispatchService = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
            var statusValueUpdateTimer = new UITimer(uiDispatchService);

            // Cycles the counter through 1, 2, 3, 0, 1 and so on. On successive ticks the text
            // therefore shows the sending string followed by one, two, three and then no dots.
            void UpdateStatusValue()
            {
                statusCounter++;

                if (statusCounter >= 4)
                    statusCounter = 0;

                var dots = Strings.SendingFeedback + string.Concat(Enumerable.Repeat(".", statusCounter));

                StatusText = dots;
            }

            // The timer is stopped in both the error branch and the success branch, so the dots
            // stop once the upload ends either way.
            statusValueUpdateTimer.Start(1000, UpdateStatusValue);

            bool status = true;
            try
            {
                var deviceInfo = Device.GetInfo();

                var appName = AppInfo.GetLocalizedApplicationName();
                var appVersion = AppInfo.GetVersion().ToString();
                var buildProperties = AppInfo.GetAppBuildProperties();
                var appType = buildProperties.AppType.ToString();

                var deviceType = HardwareInfo.GetMyTdDeviceType().ToString();
                var deviceModel = deviceInfo.Model;
                var deviceOs = deviceInfo.OperatingSystem.ToString();
                var deviceSysVersion = deviceInfo.SystemVersion;
                string uiCulture = CultureInfo.InstalledUICulture.ToString();
                string ietfLanguage = Localizer.Instance.CurrentLocale.IetfLanguageTag;
                // A null-conditional chain: with no current user or no page set, contentIdentifier
                // and schemaVersion are sent as null.
                PageSet userPageSet = UserService?.CurrentUser?.PageSet;
                string contentIdentifier = userPageSet?.ContentIdentifier;
                string schemaVersion = userPageSet?.SchemaVersion;

                var feedback = GetFormattedFeedback();

                // The upload runs through Task.Run, and awaiting it lets an exception from the
                // upload reach the catch below.
                await Task.Run(() => QuadaDorApi.UploadFeedbackAsync(string.Empty, appName,
                    appVersion, appType, deviceType, deviceModel, deviceOs, deviceSysVersion,
                    uiCulture, ietfLanguage, contentIdentifier,
                    schemaVersion, feedback, null, null, null));
            }
            catch (Exception ex)
            {
                // Any failure while gathering details or uploading ends here. The error is logged,
                // the status text changes and State.Error re-enables sending, while StatusImage
                // stays null and ShowStatus stays true.
                statusValueUpdateTimer.Stop();
                _logger.LogError(ex, "Error uploading feedback.");
                StatusText = Strings.FeedbackErrorShort;
                Status = State.Error;
                // Marks the failure so that the success block below is skipped.
                status = false;
            }

            if (status)
            {
                statusValueUpdateTimer.Stop();
                // The cancel button now reads Close, and Finished is set before Status becomes
                // Sent.
                CancelText = Strings.GenericClose;
                StatusText = Strings.FeedbackSentLong;
                StatusImage = CheckmarkImage;
                Finished = true;
                Status = State.Sent;
            }
        }

        /// <summary>
        /// Builds a plain-text body with one item per line: a header, the colour data as indented
        /// JSON, a "----" separator and the user's text.
        /// </summary>
        private string GetFormattedFeedback()
        {
            var data = FeedbackColorData.Factory(PreviewImage);
            var dataString = data == null ? "<unknown>" : JsonSerializer.Serialize(data, SerializerOptions);

            var buffer = new StringBuilder();
            buffer.AppendLine("COLOR REPLACEMENT FEEDBACK:");
            buffer.AppendLine("color data:");
            buffer.AppendLine(dataString);
            buffer.AppendLine("----");
            buffer.AppendLine("user feedback:");
            buffer.AppendLine(FeedbackText);

            // The whole body is HTML-encoded, JSON included. For example, feedback "red < blue" is
            // sent as "red &lt; blue", and JSON quotes become &quot;.
            return HttpUtility.HtmlEncode(buffer.ToString());
        }

        /// <summary>
        /// Holds what is known about the image's colour replacement. The from and to lists are JSON
        /// strings, which are serialized again as string properties of this object.
        /// </summary>
        private class FeedbackColorData
        {
            public string Identifier { get; set; }
            public string SerializedFromColors { get; set; }
            public string SerializedToColors { get; set; }

            public static FeedbackColorData Factory(IBritezaImage image)
            {
                IColorReplacementInfo replacementInfo = null;
                // Only images that implement IColorizedImage can carry replacement info. Other
                // images, and colorized images whose ColorInfo is null, take the branch below.
                if (image is IColorizedImage colorizedImage)
                {
                    replacementInfo = colorizedImage.ColorInfo;
                }

                if (replacementInfo == null)
                {
                    // Falls back to the image's own identifier, with empty strings for both colour
                    // lists.
                    return new FeedbackColorData
                    {
                        Identifier = image.Identifier,
                        SerializedFromColors = "",
                        SerializedToColors = ""
                    };
                }

                // Dictionary keys become the from-colours and values the to-colours, each
                // serialized as a separate JSON list.
                return new FeedbackColorData
                {
                    Identifier = replacementInfo.Identifier,
                    SerializedFromColors = JsonSerializer.Serialize(replacementInfo.Colors.Keys.ToList(),
                        SerializerOptions),
                    SerializedToColors = JsonSerializer.Serialize(replacementInfo.Colors.Values.ToList(),
                        SerializerOptions),
                };
            }
        }

        private enum State
        {
            /// <summary>
            /// Idle is the enum's default value, so a new dialog starts ready to send as soon as
            /// text is entered.
            /// </summary>
            Idle,
            Sending,
            Sent,
            Error,
        }
    }
}
