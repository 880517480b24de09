namespace Snap.Core.Atlas
{
   /// <summary>
   /// The kind of a library item; parsed by name from the ItemType field the server sends.
   /// </summary>
   public enum AtlasLibraryItemType
   {
      Folder,
      Activity,
      ActivitySet,
      GlobalPlayFolder,
   }
}
