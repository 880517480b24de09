namespace Snap.Core.Atlas.Interfaces
{
   /// <summary>
   /// Tells of an activity (e.g. one removed from the local library).
   /// </summary>
   public delegate void AtlasActivityEventHandler(IAtlasLibraryActivity activity);
}
