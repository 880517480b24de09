namespace Snap.Core.Atlas.Interfaces
{
   using Snap.Core.Common;

   /// <summary>
   /// Tells that an activity download ended: with an error (null on success), or cancelled.
   /// </summary>
   public delegate void AtlasActivityDownloadedEventHandler(IAtlasLibraryActivity activity, BritezaError error, bool wasCancelled);
}
