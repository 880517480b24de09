/*
 * Builds a player engine from the host's services. The library service calls Create whenever the
 * cached player cannot be reused. It wraps the user's language model into the prediction, language
 * model, translation and sound services. It passes the platform view's video, keyboard, caret and
 * pointer services, which are null when no platform service is given.
 */
namespace Snap.Core.Atlas.Services
{
   using Briteza.Atlas.Interfaces;

   /// <summary>
   /// Builds player engines, so callers depend on <see cref="IBritezaAtlasPlayer"/> only.
   /// </summary>
   public interface IBritezaAtlasPlayerFactory
   {
      IBritezaAtlasPlayer Create(
         IBritezaAtlasPlayerDelegate playerDelegate,
         IBritezaAtlasRenderer renderer,
         IBritezaAtlasVideoPlayerService videoPlayerService,
         IBritezaAtlasPredictionService predictionService,
         IBritezaAtlasLanguageModel languageModel,
         IBritezaAtlasTranslationService translationService,
         IBritezaAtlasOnScreenKeyboardController onScreenKeyboardController,
         IBritezaAtlasTextCaretService textCaretService,
         IBritezaAtlasMousePointerService mousePointerService,
         IBritezaAtlasSoundManager soundManager,
         IBritezaAtlasSettings settings,
         IBritezaAtlasFontService fontService,
         IBritezaAtlasLauncherService launcherService,
         IBritezaAtlasNotificationService notificationService,
         IBritezaAtlasLogger logger);
   }
}
