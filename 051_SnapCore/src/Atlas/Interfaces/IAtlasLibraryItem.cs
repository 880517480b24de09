namespace Snap.Core.Atlas.Interfaces
{
   using Internal;

   /// <summary>
   /// A library item as the program shows it (a folder or an activity).
   /// </summary>
   public interface IAtlasLibraryItem : IAtlasLibraryItemDescriptor
   {
      /// <summary>
      /// False once the item is no longer in the library.
      /// </summary>
      bool IsValid { get; }
   }
}
