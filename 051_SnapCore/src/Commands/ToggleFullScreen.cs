/*
 * Flips full-screen mode through an optional IFullScreenService. The service is resolved with
 * TryResolve, so its absence is handled by queuing a "not supported on device" notification
 * instead of toggling. For auto-populated buttons, the command supplies a localized label and no
 * image.
 */
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Briteza.LanguageModel.Core;
using Snap.Core.EntityModel;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.ToggleFullScreenCmdNameKey), nameof(Strings.ToggleFullScreenCmdDescKey), CommandCategoryType.Device)]
    public class ToggleFullScreen : CommandHandlerGeneric, IButtonAutoPopulator
    {
        private IFullScreenService _fullscreenService;

        /// <summary>
        /// Resolves lazily. A failed TryResolve leaves the field null, so resolution is tried again
        /// on the next access; a found service is cached for the life of the instance.
        /// </summary>
        private IFullScreenService FullscreenService
        {
            get
            {
                if (_fullscreenService == null)
                {
                    CoreIoc.Provider.TryResolve(out _fullscreenService);
                }

                return _fullscreenService;
            }
        }

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode { get { return false; } }

        /// <inheritdoc/>
        public override bool ExtendsVisitMode { get { return false; } }

        /// <inheritdoc/>
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            return null;
        }

        /// <inheritdoc/>
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("ToggleFullScreenCmdNameKey", languageModel.CultureInfo);
        }

        /// <inheritdoc/>
        public override void Execute()
        {
            if (FullscreenService != null)
            {
                // Reads the current state and writes its inverse, so each Execute switches full
                // screen on or off.
                var currentstate = FullscreenService.FullScreenEnabled;
                FullscreenService.FullScreenEnabled = !currentstate;
            }
            else
            {
                // Reached when no full-screen service could be resolved.
                CoreIoc.Provider.Resolve<IUINotificationPublishingService>().QueueNotification(UINotification.Create(Strings.OperationNotSupportedOnDevice));
            }
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            // The command has no parameters, so type alone decides equality.
            return other is ToggleFullScreen;
        }
    }
}
