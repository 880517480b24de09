/*
 * Decides before a downloadable TTS voice is installed whether a licence agreement has to be
 * accepted first. Voices of the one engine ID matched here need either a breadcrumb flag already
 * set in global settings or the user's confirmation in a EULA dialog, whose title and message come
 * from the two nested localizers. Every other voice passes at once.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    internal sealed class VoiceInstallationRequirements : IVoiceInstallationRequirements
    {
        private readonly IEulaDialogHelper _eulaDialogPresenter;
        private readonly IGlobalSettings _globalSettings;
        private readonly ILogger _logger;

        public VoiceInstallationRequirements(ILogger<VoiceInstallationRequirements> logger, IGlobalSettings globalSettings, IEulaDialogHelper eulaDialogPresenter)
        {
            _logger = logger;
            _globalSettings = globalSettings;
            _eulaDialogPresenter = eulaDialogPresenter;
        }

        public async Task<bool> CheckAsync(IDownloadableTtsVoiceInfo ttsVoiceInfo)
        {
            // A null voice throws rather than being treated as passing.
            if (ttsVoiceInfo == null)
            {
                throw new ArgumentNullException(nameof(ttsVoiceInfo));
            }

            // Microsoft Neural voices
            if (string.Equals(ttsVoiceInfo.EngineId, "63B1AEF5-4AD2-438B-B649-9D8B4DD0AD55", StringComparison.OrdinalIgnoreCase))
            {
                // The engine ID above is compared case-insensitively; once this flag is set the
                // dialog is not shown again.
                if (_globalSettings.Breadcrumbs.Flags.HasFlag(BreadcrumbFlags.EulaMsEmbeddedOk2026))
                {
                    return true;
                }

                _logger.LogInformation("Accepting EULA for MS Embedded voices is required...");

                // The dialog's answer is returned as is, so a refusal gives false; this method
                // does not set the breadcrumb flag itself.
                return await _eulaDialogPresenter.ShowFeatureEulaConfirmationDialogAsync(
                    new TitleLocalizer(),
                    new MessageLocalizer(ttsVoiceInfo)).ConfigureAwait(false);
            }

            return true;
        }

        private sealed class TitleLocalizer : ILocalizedTextProvider
        {
            private static readonly string _textKey = "EndUserLicenceAgreement";

            public string GetLocalizedText(CultureInfo culture = null)
            {
                // Without an explicit culture the current Strings culture is used.
                if (culture == null)
                {
                    culture = Strings.Culture;
                }

                return string.IsNullOrEmpty(_textKey) ? null : Localizer.Instance.Localize(_textKey, culture);
            }
        }

        private sealed class MessageLocalizer : ILocalizedTextProvider
        {
            private static readonly string _messageKey = "EulaVoiceInstallationConfirmationMessage";
            private readonly IDownloadableTtsVoiceInfo _ttsVoiceInfo;

            public MessageLocalizer(IDownloadableTtsVoiceInfo ttsVoiceInfo)
            {
                _ttsVoiceInfo = ttsVoiceInfo;
            }

            public string GetLocalizedText(CultureInfo culture = null)
            {
                if (culture == null)
                {
                    culture = Strings.Culture;
                }

                // The localized message serves as a format string with the voice's display name as
                // argument {0}.
                return String.Format(Localizer.Instance.Localize(_messageKey, culture), _ttsVoiceInfo.DisplayName);
            }
        }
    }
}
