/*
 * The descriptor for a folder. It adds the parent folder's name to the shared item fields, and it
 * reports its kind as Folder.
 */
namespace Snap.Core.Atlas.Models.Internal
{
   using System;
   using Interfaces;
   using Interfaces.Internal;

   public class AtlasLibraryFolderDescriptor : AtlasLibraryItemDescriptor, IAtlasLibraryFolderDescriptor
   {
      public AtlasLibraryFolderDescriptor()
      {
      }

      public AtlasLibraryFolderDescriptor(IAtlasLibraryFolderDescriptor descriptor)
         : this(descriptor.Id, descriptor.ParentFolderId, descriptor.Name, descriptor.ThumbnailUri, descriptor.OwnerEmailAddress, descriptor.ParentFolderName)
      {
      }

      public AtlasLibraryFolderDescriptor(long id, long parentFolderId, string name, Uri thumbnailUri, string ownerEmailAddress, string parentFolderName)
         : base(id, parentFolderId, name, thumbnailUri, ownerEmailAddress)
      {
         ParentFolderName = parentFolderName;
      }

      public override AtlasLibraryItemType ItemType => AtlasLibraryItemType.Folder;

      /// <summary>
      /// Has a private setter, so outside the constructors it changes only through CopyFrom from
      /// another folder descriptor.
      /// </summary>
      public string ParentFolderName { get; private set; }

      public override void CopyFrom(IAtlasLibraryItemDescriptor otherItemDescriptor)
      {
         base.CopyFrom(otherItemDescriptor);
         // Non-folder descriptors passed in update only the base fields.
         if (otherItemDescriptor is AtlasLibraryFolderDescriptor otherLibraryFolder)
         {
            ParentFolderName = otherLibraryFolder.ParentFolderName;
         }
      }
   }
}
