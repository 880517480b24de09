/*
 * Sends text to Google Assistant, either when a button is pressed or when the message window's
 * share menu picks Google Assistant as the destination. Execute chooses the text from the message
 * window or from the button itself. It then passes that text to TryShareAsync, together with the
 * language model's culture and the page set user's authorizer, and does not wait for the result.
 * TryShareAsync drops empty text and checks authorization before connectivity. If either check
 * fails it queues a UI notification instead of sending. TextSource is the only stored parameter,
 * so deep copy and equality depend on it alone.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.GoogleAssistant;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.SendGoogleAssistantCmdNameKey), nameof(Strings.SendGoogleAssistantCmdDescKey), CommandCategoryType.EnvironmentalControl)]
    public class SendGoogleAssistantCommand : CommandHandler<Button>, IButtonAutoPopulator, IShareMessageWindowAction
    {
        /// <summary>
        /// Symbol id that goes with the bundled Google molecule image when the share destination
        /// image is built.
        /// </summary>
        private const int GoogleMoleculeSymbolId = 43964;

        /// <summary>
        /// Resolved once per instance. It is used only to log failures of the send that Execute
        /// does not await.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<SendGoogleAssistantCommand>>();

        private GoogleAssistantTextSource _textSource;

        /// <summary>
        /// Gets or sets source for Google Assistant
        /// </summary>
        public GoogleAssistantTextSource TextSource
        {
            get => _textSource;
            set
            {
                // Returning early on an equal value means no change notification is raised when
                // nothing changed.
                if (_textSource == value) return;

                _textSource = value;
                OnPropertyChanged(nameof(TextSource));
            }
        }

        public override bool ExtendsVisitMode => false;

        public override bool ParticipatesInVisitMode => true;

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            // The label is the TextSource value converted to a string by the converter, with null
            // culture and parameter. The page set and language model are not used.
            var converter = new GoogleAssistantTextSourceValueConverter();

            return converter.ConvertUsingCultureInfo(TextSource, typeof(string), parameter: null, culture: null);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // No image is offered, so an auto-populated button gets only the label.
            return null;
        }

        public IBritezaImage GetShareDestinationImage(IPageSet pageSet)
        {
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            var image = resourceService.GetImage("Google_molecule.emf");
            // The lambda captures the image fetched above, and its data is read only when the
            // symbol needs it.
            return SymbolLibrary.FactoryLibrarySymbolImage(GoogleMoleculeSymbolId, () => image.Data);
        }

        public string GetShareDestinationLabel(CultureInfo localizationCulture)
        {
            return Localizer.Instance.Localize("GoogleAssistant", localizationCulture);
        }

        public Task ShareMessageWindowSelectedTextAsync(IPageSet pageSet)
        {
            var googleAuthorizer = CoreIoc.Provider.Resolve<IUserService>().CurrentUser.GoogleAuthorizer;
            // Unlike Execute, this path uses Strings.Culture and the current user from the user
            // service. It also returns the task to the caller instead of firing and forgetting it.
            return TryShareAsync(pageSet.MessageWindow.GetEffectiveText(), Strings.Culture, googleAuthorizer);
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (dstCommandHandler is SendGoogleAssistantCommand command)
            {
                command.TextSource = TextSource;
            }
        }

        public override bool Equals(CommandHandler other)
        {
            return other is SendGoogleAssistantCommand command && TextSource == command.TextSource;
        }

        public override void Execute(Button button)
        {
            string text;

            // Any TextSource other than MessageWindow takes the text from the button itself.
            if (TextSource == GoogleAssistantTextSource.MessageWindow)
            {
                text = button.Page.PageSet.MessageWindow.GetEffectiveText();
            }
            else
            {
                // A blank message falls back to the label, and a blank label gives null. For
                // example, Message "  " with CurrentLabel "Lights on" sends "Lights on". If both
                // are blank, TryShareAsync returns quietly.
                text = !string.IsNullOrWhiteSpace(button.Message)
                    ? button.Message
                    : !string.IsNullOrWhiteSpace(button.CurrentLabel)
                        ? button.CurrentLabel
                        : null;
            }

            var cultureInfo = button.LanguageModel.CultureInfo;
            var googleAuthorizer = button.Page.PageSet.User.GoogleAuthorizer;
            // Execute returns at once. Any exception from the send is routed to _logger instead of
            // reaching the caller.
            TryShareAsync(text, cultureInfo, googleAuthorizer).FireAndForget(_logger);
        }

        private async Task TryShareAsync(string text, CultureInfo cultureInfo, GoogleAuthorization.GoogleAuthorizer googleAuthorizer)
        {
            // Only null or empty text is dropped here, so message window text made of spaces alone
            // still gets sent.
            if (string.IsNullOrEmpty(text))
                return;

            string messageText = null;

            // Authorization is checked first, so a user who is not connected to Google sees that
            // warning even when offline.
            var isAuthorized = await googleAuthorizer.GetIsAuthorized(GoogleAuthorization.GoogleAuthScope.AssistantSdk);
            if (!isAuthorized)
            {
                messageText = Strings.ConnectToGoogleWarning;
            }
            else if (!CoreIoc.Provider.Resolve<IWebConnectionStatusService>().IsWebConnectionAvailable())
            {
                messageText = Strings.GoogleAssistantCommandErrorNoConnection;
            }

            // At most one notification is queued, and the send is skipped whenever one is.
            if (messageText != null)
            {
                CoreIoc.Provider.Resolve<IUINotificationPublishingService>().QueueNotification(UINotification.Create(messageText));
                return;
            }

            // Reached only when authorized and online. It uses whichever culture the caller chose.
            await CoreIoc.Provider.Resolve<IGoogleAssistant>()
                .SendCommandAsync(googleAuthorizer, text, cultureInfo);
        }
    }
}
