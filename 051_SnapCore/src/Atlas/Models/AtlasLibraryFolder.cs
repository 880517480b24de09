/*
 * A library folder: the folder descriptor plus a validity flag that is not serialized. CopyFrom
 * extends the descriptor copy with that flag.
 */
namespace Snap.Core.Atlas.Models
{
   using System;
   using global::Newtonsoft.Json;
   using Interfaces;
   using Interfaces.Internal;
   using Internal;

   public class AtlasLibraryFolder : AtlasLibraryFolderDescriptor, IAtlasLibraryFolder
   {
      public AtlasLibraryFolder(IAtlasLibraryFolderDescriptor folderDescriptor)
         : base(folderDescriptor)
      {
      }

      /// <summary>
      /// Builds a folder from an activity set by carrying over its common item fields. The parent
      /// folder name is set to an empty string, because the set descriptor has none.
      /// </summary>
      public AtlasLibraryFolder(IAtlasLibraryActivitySetDescriptor activitySetDescriptor)
         : this(activitySetDescriptor.Id, activitySetDescriptor.ParentFolderId, activitySetDescriptor.Name, activitySetDescriptor.ThumbnailUri, activitySetDescriptor.OwnerEmailAddress, string.Empty)
      {
      }

      public AtlasLibraryFolder(long id, long parentFolderId, string name, Uri thumbnailUri, string ownerEmailAddress, string parentFolderName)
         : base(id, parentFolderId, name, thumbnailUri, ownerEmailAddress, parentFolderName)
      {
      }

      public AtlasLibraryFolder()
      {
      }

      /// <summary>
      /// Defaults to true and is set directly, with no change notification, unlike the activity
      /// model.
      /// </summary>
      [JsonIgnore]
      public bool IsValid { get; set; } = true;

      public override void CopyFrom(IAtlasLibraryItemDescriptor otherItemDescriptor)
      {
         base.CopyFrom(otherItemDescriptor);
         // IsValid is taken over only from another AtlasLibraryFolder; other descriptors update
         // just the inherited fields.
         if (otherItemDescriptor is AtlasLibraryFolder otherLibraryFolder)
         {
            IsValid = otherLibraryFolder.IsValid;
         }
      }
   }
}
