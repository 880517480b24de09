namespace Snap.Core.Atlas
{
   /// <summary>
   /// The step an activity download is at.
   /// </summary>
   public enum AtlasLibraryActivityDownloadState
   {
      Downloading,
      Converting
   }
}
