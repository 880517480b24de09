/*
 * The descriptor for an activity item. It adds the last-updated time to the shared item fields,
 * and it reports its kind as Activity.
 */
namespace Snap.Core.Atlas.Models.Internal
{
   using System;
   using global::Newtonsoft.Json;
   using Interfaces;
   using Interfaces.Internal;

   public class AtlasLibraryActivityDescriptor : AtlasLibraryItemDescriptor, IAtlasLibraryActivityDescriptor
   {
      public AtlasLibraryActivityDescriptor()
      {
      }

      /// <summary>
      /// Copies every field from another activity descriptor by chaining to the full constructor.
      /// </summary>
      public AtlasLibraryActivityDescriptor(IAtlasLibraryActivityDescriptor descriptor)
         : this(descriptor.Id, descriptor.ParentFolderId, descriptor.Name, descriptor.ThumbnailUri, descriptor.OwnerEmailAddress, descriptor.LastUpdatedEst)
      {
      }

      public AtlasLibraryActivityDescriptor(long id, long parentFolderId, string name, Uri thumbnailUri, string ownerEmailAddress, DateTime lastUpdatedEst)
         : base(id, parentFolderId, name, thumbnailUri, ownerEmailAddress)
      {
         LastUpdatedEst = lastUpdatedEst;
      }

      public override AtlasLibraryItemType ItemType => AtlasLibraryItemType.Activity;

      /// <summary>
      /// Serialized under the JSON name "lastUpdated". The value is stored as given, with no
      /// time-zone conversion.
      /// </summary>
      [JsonProperty("lastUpdated")]
      public DateTime LastUpdatedEst { get; set; }

      public override void CopyFrom(IAtlasLibraryItemDescriptor otherItemDescriptor)
      {
         base.CopyFrom(otherItemDescriptor);
         // The type test means a folder or set descriptor passed in only updates the base fields,
         // leaving LastUpdatedEst unchanged.
         if (otherItemDescriptor is AtlasLibraryActivityDescriptor otherLibraryActivity)
         {
            LastUpdatedEst = otherLibraryActivity.LastUpdatedEst;
         }
      }
   }
}
