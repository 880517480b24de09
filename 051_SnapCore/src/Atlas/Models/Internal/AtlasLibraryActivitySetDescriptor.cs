namespace Snap.Core.Atlas.Models.Internal
{
   using System;
   using Interfaces;
   using Interfaces.Internal;

   /// <summary>
   /// The descriptor for an activity set. It holds only the shared item fields and reports its kind
   /// as ActivitySet.
   /// </summary>
   public class AtlasLibraryActivitySetDescriptor : AtlasLibraryItemDescriptor, IAtlasLibraryActivitySetDescriptor
   {
      public AtlasLibraryActivitySetDescriptor()
      {
      }

      public AtlasLibraryActivitySetDescriptor(long id, long parentFolderId, string name, Uri thumbnailUri, string ownerEmailAddress)
         : base(id, parentFolderId, name, thumbnailUri, ownerEmailAddress)
      {
      }

      public override AtlasLibraryItemType ItemType => AtlasLibraryItemType.ActivitySet;
   }
}
