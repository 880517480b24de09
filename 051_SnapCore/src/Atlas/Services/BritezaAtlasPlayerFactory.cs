/*
 * Creates the player engine and hands it out only through IBritezaAtlasPlayer, wrapped in a
 * private adapter. Create constructs the engine from fifteen services and wraps it. The adapter
 * holds that one engine instance and forwards every call, event subscription and property access
 * to it without changing arguments or results. It adds no state or checks of its own, so
 * behaviour, threading and exceptions are exactly those of the engine.
 */
namespace Snap.Core.Atlas.Services
{
   using System;
   using System.Collections.Generic;
   using Briteza.Atlas;
   using Briteza.Atlas.Interfaces;
   using Briteza.Atlas.Types;

   /// <summary>
   /// Creates player engine instances behind IBritezaAtlasPlayer, so callers depend on the interface
   /// rather than on BritezaAtlasPlayer itself.
   /// </summary>
   internal sealed class BritezaAtlasPlayerFactory : IBritezaAtlasPlayerFactory
   {
      #region --[ interface IBritezaAtlasPlayer ]------------------

      /// <summary>
      /// Holds exactly one engine instance for its whole life. The adapter has no logic, so any new
      /// member on the interface must be forwarded here by hand.
      /// </summary>
      private sealed class BritezaAtlasPlayerAdapter : IBritezaAtlasPlayer
      {
         private readonly BritezaAtlasPlayer _britezaAtlasPlayer;
         public BritezaAtlasPlayerAdapter(BritezaAtlasPlayer britezaAtlasPlayer) => _britezaAtlasPlayer = britezaAtlasPlayer;

         /// <summary>
         /// Subscribing through the adapter attaches the handler straight to the engine's event.
         /// Removal must therefore pass the same delegate instance that was added.
         /// </summary>
         public event Action ExitPlayerRequested
         {
            add => _britezaAtlasPlayer.ExitPlayerRequested += value;
            remove => _britezaAtlasPlayer.ExitPlayerRequested -= value;
         }

         public event Action ExitLibraryRequested
         {
            add => _britezaAtlasPlayer.ExitLibraryRequested += value;
            remove => _britezaAtlasPlayer.ExitLibraryRequested -= value;
         }


         /// <summary>
         /// Reads and writes the engine's own delegate, so a value set here replaces whatever the
         /// engine held before.
         /// </summary>
         public Action Focused
         {
            get => _britezaAtlasPlayer.Focused;
            set => _britezaAtlasPlayer.Focused = value;
         }

         public void BuildAccessibilityModel(List<BritezaAtlasAccessibilityItem> model, bool grouped) => _britezaAtlasPlayer.BuildAccessibilityModel(model, grouped);

         public void CloseProject() => _britezaAtlasPlayer.CloseProject();

         /// <summary>
         /// Disposing the adapter disposes the wrapped engine, so the adapter must not be used
         /// afterwards.
         /// </summary>
         public void Dispose() => _britezaAtlasPlayer.Dispose();

         public void Draw(IBritezaAtlasDC dc) => _britezaAtlasPlayer.Draw(dc);

         public BritezaAtlasSize GetCurrentPageSize() => _britezaAtlasPlayer.GetCurrentPageSize();

         public byte[] GetScreenshot(float dpi) => _britezaAtlasPlayer.GetScreenshot(dpi);

         public void HaltAllSounds() => _britezaAtlasPlayer.HaltAllSounds();

         public BritezaAtlasAccessibilityItem HitTest(BritezaAtlasPoint point) => _britezaAtlasPlayer.HitTest(point);

         public void OnFocus(bool focus) => _britezaAtlasPlayer.OnFocus(focus);

         public bool OnIdle() => _britezaAtlasPlayer.OnIdle();

         public void OnKeyDown(int keyCode, bool alt, bool ctrl, bool shift) => _britezaAtlasPlayer.OnKeyDown(keyCode, alt, ctrl, shift);

         public void OnKeyPressed(char key) => _britezaAtlasPlayer.OnKeyPressed(key);

         public void OnKeyUp(int keyCode, bool alt, bool ctrl, bool shift) => _britezaAtlasPlayer.OnKeyUp(keyCode, alt, ctrl, shift);

         public void OnMouseDown(BritezaAtlasMouseEventArgs mouseEventArgs) => _britezaAtlasPlayer.OnMouseDown(mouseEventArgs);

         public void OnMouseMoved(BritezaAtlasMouseEventArgs mouseEventArgs) => _britezaAtlasPlayer.OnMouseMoved(mouseEventArgs);

         public void OnMouseUp(BritezaAtlasMouseEventArgs mouseEventArgs) => _britezaAtlasPlayer.OnMouseUp(mouseEventArgs);

         public void OpenProject(System.IO.Stream projectStream) => _britezaAtlasPlayer.OpenProject(projectStream);

         /// <summary>
         /// Takes nine of the services that Create takes. The prediction service, language model,
         /// sound manager, settings, notification service and logger are not passed again, and the
         /// order also differs: the translation service comes after the mouse pointer service here
         /// but before the keyboard controller in Create.
         /// </summary>
         public void RecycleWith(
            IBritezaAtlasPlayerDelegate playerDelegate,
            IBritezaAtlasRenderer renderer,
            IBritezaAtlasVideoPlayerService videoPlayerService,
            IBritezaAtlasOnScreenKeyboardController onScreenKeyboardController,
            IBritezaAtlasTextCaretService textCaretService,
            IBritezaAtlasMousePointerService mousePointerService,
            IBritezaAtlasTranslationService translationService,
            IBritezaAtlasFontService fontService,
            IBritezaAtlasLauncherService launcherService)
         {
            // Arguments are forwarded in the same order they were received. Because they are all
            // different interface types, a mix-up in the order is a compile error rather than a
            // silent swap.
            _britezaAtlasPlayer.RecycleWith(playerDelegate, renderer, videoPlayerService, onScreenKeyboardController, textCaretService, mousePointerService, translationService, fontService, launcherService);
         }

         public void RestartProject() => _britezaAtlasPlayer.RestartProject();

         public void SetSize(BritezaAtlasSize size) => _britezaAtlasPlayer.SetSize(size);
      }

      #endregion

      /// <summary>
      /// Builds a new engine on each call; nothing is cached or shared between calls. The fifteen
      /// services go to the engine constructor in the order listed here.
      /// </summary>
      public IBritezaAtlasPlayer Create(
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
         IBritezaAtlasLogger logger)
         => new BritezaAtlasPlayerAdapter(new BritezaAtlasPlayer(
            playerDelegate,
            renderer,
            videoPlayerService,
            predictionService,
            languageModel,
            translationService,
            onScreenKeyboardController,
            textCaretService,
            mousePointerService,
            soundManager,
            settings,
            fontService,
            launcherService,
            notificationService,
            logger));
   }
}
