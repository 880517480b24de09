namespace Snap.Core.Atlas.Models.Internal
{
   using System;
   using global::Newtonsoft.Json;
   using Interfaces;
   using Interfaces.Internal;

   /// <summary>
   /// The base for every library item descriptor. It holds the id, parent folder id, name,
   /// thumbnail and owner, and subclasses fix ItemType. The parameterless constructor lets JSON
   /// deserialization populate the private setters. CopyFrom is the one path that overwrites these
   /// fields after construction, and each subclass extends it.
   /// </summary>
   public abstract class AtlasLibraryItemDescriptor : IAtlasLibraryItemDescriptor
   {
      protected AtlasLibraryItemDescriptor()
      {
      }

      protected AtlasLibraryItemDescriptor(long id, long parentFolderId, string name, Uri thumbnailUri, string ownerEmailAddress)
      {
         Id = id;
         ParentFolderId = parentFolderId;
         Name = name;
         ThumbnailUri = thumbnailUri;
         OwnerEmailAddress = ownerEmailAddress;
      }

      public long Id { get; private set; }
      public long ParentFolderId { get; private set; }
      public string Name { get; private set; }
      /// <summary>
      /// Mapped to the JSON name "thumbnailUrl". It is the only base field with a public setter.
      /// </summary>
      [JsonProperty("thumbnailUrl")]
      public Uri ThumbnailUri { get; set; }
      public string OwnerEmailAddress { get; private set; }

      public abstract AtlasLibraryItemType ItemType { get; }

      /// <summary>
      /// Copies all five shared fields from any descriptor, whatever its kind. Overrides call this
      /// first and then copy their own fields when the source has the same type.
      /// </summary>
      public virtual void CopyFrom(IAtlasLibraryItemDescriptor otherItemDescriptor)
      {
         Id = otherItemDescriptor.Id;
         ParentFolderId = otherItemDescriptor.ParentFolderId;
         Name = otherItemDescriptor.Name;
         ThumbnailUri = otherItemDescriptor.ThumbnailUri;
         OwnerEmailAddress = otherItemDescriptor.OwnerEmailAddress;
      }
   }
}
