namespace Snap.Core.Atlas.Interfaces
{
   using System;
   using System.Collections.Generic;
   using System.Threading;
   using System.Threading.Tasks;
   using Internal;
   using Models;
   using Models.Internal;

   /// <summary>
   /// The library on the server: its items, thumbnails and activity downloads.
   /// </summary>
   public interface IAtlasRemoteLibraryService : IAtlasLibraryItemDescriptorProvider, IDisposable
   {
      /// <summary>
      /// Downloads the activity, its thumbnail and its folders' thumbnails to the given local places;
      /// the outcome is told through the callback only.
      /// </summary>
      void DownloadActivity(AtlasLibraryActivity activity,
         Uri destinationActivityLocalUri,
         Uri destinationThumbnailLocalUri,
         IEnumerable<Tuple<Uri, Uri>> folderRemoteAndLocalThumbnailUris,
         CancellationToken cancellationToken,
         AtlasLibraryActivityMainThreadDownloadCallback callback = null);

      Task<byte[]> GetThumbnailBytes(Uri remoteThumbnailUri, CancellationToken cancellationToken);

      long GetRootFolderId();
   }
}
