namespace Snap.Core.Atlas.Services
{
   using System;
   using Briteza.Access;
   using Briteza.Atlas.Interfaces;
   using Snap.Core.Common;

   /// <summary>
   /// What the platform's player view gives an activity player: its services, and how to map and
   /// sharpen access highlights on screen.
   /// </summary>
   public interface IAtlasPlayerPlatformService
   {
      Func<BritezaAccessRect, BritezaAccessRect> AccessCoordinateMapper { get; }

      Action<AccessMethodSharpen, BritezaAccessRect, BritezaColor, bool> Sharpener { get; }

      IBritezaAtlasVideoPlayerService VideoPlayerService { get; }

      IBritezaAtlasTextCaretService TextCaretService { get; }

      IBritezaAtlasMousePointerService MousePointerService { get; }

      IBritezaAtlasOnScreenKeyboardController OnScreenKeyboardController { get; }
   }
}
