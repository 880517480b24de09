/*
 * An engine that plays one activity project inside a host view. The library service gets a player
 * from the factory and loads its project through OpenProject from the offline file. The cached
 * player is not disposed when its view closes: HaltAllSounds and GetScreenshot are called instead,
 * and a later visit binds it to the new host with RecycleWith rather than reopening the project.
 * Players other than the cached one are disposed.
 */
namespace Snap.Core.Atlas.Services
{
   using System;
   using System.Collections.Generic;
   using Briteza.Atlas.Interfaces;
   using Briteza.Atlas.Types;

   /// <summary>
   /// A player engine for one activity (see BritezaAtlasPlayerFactory).
   /// </summary>
   public interface IBritezaAtlasPlayer : IDisposable
   {
      event Action ExitPlayerRequested;

      event Action ExitLibraryRequested;

      Action Focused { get; set; }

      void BuildAccessibilityModel(List<BritezaAtlasAccessibilityItem> model, bool grouped);

      void CloseProject();

      void Draw(IBritezaAtlasDC dc);

      BritezaAtlasSize GetCurrentPageSize();

      /// <summary>
      /// The library service asks for this at 96 dpi; a null result leaves no screenshot.
      /// </summary>
      byte[] GetScreenshot(float dpi);

      void HaltAllSounds();

      BritezaAtlasAccessibilityItem HitTest(BritezaAtlasPoint point);

      void OnFocus(bool focus);

      bool OnIdle();

      void OnKeyDown(int keyCode, bool alt, bool ctrl, bool shift);

      void OnKeyPressed(char key);

      void OnKeyUp(int keyCode, bool alt, bool ctrl, bool shift);

      void OnMouseDown(BritezaAtlasMouseEventArgs mouseEventArgs);

      void OnMouseMoved(BritezaAtlasMouseEventArgs mouseEventArgs);

      void OnMouseUp(BritezaAtlasMouseEventArgs mouseEventArgs);

      /// <summary>
      /// The library service closes the stream as soon as this call returns.
      /// </summary>
      void OpenProject(System.IO.Stream projectStream);

      /// <summary>
      /// Rebinds the player to a new set of host services.
      /// </summary>
      void RecycleWith(
         IBritezaAtlasPlayerDelegate playerDelegate,
         IBritezaAtlasRenderer renderer,
         IBritezaAtlasVideoPlayerService videoPlayerService,
         IBritezaAtlasOnScreenKeyboardController onScreenKeyboardController,
         IBritezaAtlasTextCaretService textCaretService,
         IBritezaAtlasMousePointerService mousePointerService,
         IBritezaAtlasTranslationService translationService,
         IBritezaAtlasFontService fontService,
         IBritezaAtlasLauncherService launcherService);

      void RestartProject();

      void SetSize(BritezaAtlasSize size);
   }
}
