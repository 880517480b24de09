namespace Snap.Core.Atlas.Interfaces.Internal
{
   using System;

   /// <summary>
   /// What the library says of any item: folder, activity or activity set.
   /// </summary>
   public interface IAtlasLibraryItemDescriptor
   {
      long Id { get; }

      long ParentFolderId { get; }

      string Name { get; }

      Uri ThumbnailUri { get; }

      string OwnerEmailAddress { get; }

      AtlasLibraryItemType ItemType { get; }

      /// <summary>
      /// Copies the fields of another item into this one.
      /// </summary>
      void CopyFrom(IAtlasLibraryItemDescriptor otherItemDescriptor);
   }
}
