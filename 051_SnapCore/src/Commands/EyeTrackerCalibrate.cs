/*
 * Launches the eye tracker calibration applet when the user's access method is gaze selection and
 * otherwise queues a UI notification instead. One applet, held in a static property, is shared by
 * every instance, so each run calls Launch on the same object. The launch task is not awaited;
 * FireAndForget receives this instance's logger. The command also supplies a label and image for
 * auto-populated buttons.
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
    /// <summary>
    /// Starts eye tracker calibration flow.
    /// </summary>
    [Command(nameof(Strings.EyeTrackerCalibrateCmdNameKey), nameof(Strings.EyeTrackerCalibrateCmdDescKey), CommandCategoryType.AccessMethod)]
    public class EyeTrackerCalibrate : CommandHandler<IPageSet>, IButtonAutoPopulator
    {
        private const int CalibrateSymbolId = 43766;
        /// <summary>
        /// Created once for the type, not per command instance.
        /// </summary>
        private static CalibrateApplet Applet { get; } = new CalibrateApplet();

        private readonly ILogger<EyeTrackerCalibrate> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="EyeTrackerCalibrate" /> class.
        /// </summary>
        public EyeTrackerCalibrate()
        {
            // Created through the logger factory when the instance is constructed.
            _logger = CoreIoc.Provider.Resolve<ILoggerFactory>().CreateLogger<EyeTrackerCalibrate>();
        }

        /// <inheritdoc />
        public override bool ExtendsVisitMode => true;

        /// <inheritdoc />
        public override bool ParticipatesInVisitMode => true;

        /// <inheritdoc />
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize(nameof(Strings.CalibrateTitle), languageModel.CultureInfo);
        }

        /// <inheritdoc />
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage("eye_tracker_calibrate.emf");
            // The resource image is fetched once; the lambda only hands out its Data when asked.
            return SymbolLibrary.FactoryLibrarySymbolImage(CalibrateSymbolId, () => { return image.Data; });
        }

        /// <inheritdoc />
        public override bool Equals(CommandHandler other)
        {
            return other is EyeTrackerCalibrate;
        }

        /// <inheritdoc />
        public override void Execute(IPageSet currentPageSet)
        {
            // Every access method other than GazeSelection gets the notification and returns
            // without launching.
            if (currentPageSet.User.Settings.AccessMethodType != AccessMethodType.GazeSelection)
            {
                CoreIoc.Provider.Resolve<IUINotificationPublishingService>().QueueNotification(UINotification.Create(Strings.GazeInteractionOperationNotSupportedForAccessMethod));
                return;
            }

            Applet.Launch().FireAndForget(_logger);
        }

        /// <inheritdoc />
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }
    }
}
