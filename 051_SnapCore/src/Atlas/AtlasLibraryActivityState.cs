namespace Snap.Core.Atlas
{
   /// <summary>
   /// Where an activity's content is: not yet downloaded, being downloaded, or stored locally.
   /// </summary>
   public enum AtlasLibraryActivityState
   {
      New,
      DownloadInProgress,
      Local
   }
}
