namespace Snap.Core.Atlas.Interfaces
{
   using System;
   using System.Collections.Generic;
   using System.Threading;
   using System.Threading.Tasks;
   using Internal;

   /// <summary>
   /// The user's offline copy of the library: a manifest of the items plus the downloaded files.
   /// </summary>
   public interface IAtlasLocalLibraryService : IAtlasLibraryItemDescriptorProvider, IDisposable
   {
      /// <summary>
      /// Raised on the main thread when a cached activity is evicted.
      /// </summary>
      event AtlasActivityEventHandler LocalActivityRemoved;

      Task AddOrUpdateActivity(IAtlasLibraryActivity activity, IEnumerable<IAtlasLibraryFolderDescriptor> parentFolderList, CancellationToken cancellationToken);

      Task DeleteItem(IAtlasLibraryItemDescriptor item, CancellationToken cancellationToken);

      byte[] GetThumbnailBytes(Uri localThumbnailUri);

      Uri GetLocalUriForItem(IAtlasLibraryItemDescriptor itemDescriptor);

      Uri GetLocalThumbnailUriForItem(IAtlasLibraryItemDescriptor itemDescriptor);
   }
}
