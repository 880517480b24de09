namespace Snap.Core.Atlas
{
   /// <summary>
   /// The step a library fetch is at, reported to the fetch state callback.
   /// </summary>
   public enum AtlasLibraryFetchState
   {
      Authorizing,
      Fetching,
      PerformingOneTimeInit
   }
}
