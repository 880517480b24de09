/*
 * Runs a page-set command that opens a track-status applet, but only when the page set's user has
 * gaze selection as the access method. For any other access method it queues a UI notification and
 * launches nothing. For button auto-population it supplies a localized title and an image built
 * from an embedded resource under a fixed symbol id. The applet is held statically, so every
 * instance of this command launches the same object.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Briteza.Access;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    [Command("EyeTrackerShowStatusCmdNameKey", "EyeTrackerShowStatusCmdDescKey", CommandCategoryType.AccessMethod)]
    public class EyeTrackerShowStatus : CommandHandler<IPageSet>, IButtonAutoPopulator
    {
        /// <summary>
        /// Created once for the type, so repeated executions and copies of the command share one
        /// applet instance.
        /// </summary>
        private static EyeControlApplet Applet { get; } = new TrackStatusApplet();
        private readonly ILogger<EyeTrackerShowStatus> _logger = CoreIoc.Provider.Resolve<ILoggerFactory>().CreateLogger<EyeTrackerShowStatus>();

        private const int TrackStatusId = 43776;

        public EyeTrackerShowStatus() {}

        public override bool ExtendsVisitMode => true;

        public override bool ParticipatesInVisitMode => true;

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("ShowTrackStatusTitle", languageModel.CultureInfo);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            var image = resourceService.GetImage("eye_tracker_status.emf");

            // The resource lookup above runs on every call; only reading the image data is
            // deferred to the delegate.
            return SymbolLibrary.FactoryLibrarySymbolImage(TrackStatusId, () => image.Data);
        }

        public override bool Equals(CommandHandler other)
        {
            // The command carries no configuration, so any two instances compare equal.
            return other is EyeTrackerShowStatus;
        }

        public override void Execute(IPageSet currentPageSet)
        {
            // The check reads the settings of the page set's user, not the user service's current
            // user.
            if (currentPageSet.User.Settings.AccessMethodType != AccessMethodType.GazeSelection)
            {
                var queueNotification = CoreIoc.Provider.Resolve<IUINotificationPublishingService>();
                queueNotification.QueueNotification(UINotification.Create(Strings.GazeInteractionOperationNotSupportedForAccessMethod));
                return;
            }

            // The launch task is not awaited; it is handed to FireAndForget together with the
            // logger, so Execute does not wait on it.
            Applet.Launch().FireAndForget(_logger);
        }

        /// <summary>
        /// There are no per-instance parameters, so copying has nothing to transfer.
        /// </summary>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }
    }
}
