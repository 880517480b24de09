namespace Snap.Core.Atlas.Interfaces
{
   using System;
   using System.Globalization;
   using System.Threading;
   using System.Threading.Tasks;
   using Briteza.Atlas.Interfaces;
   using Briteza.LanguageModel.Core;
   using Models;
   using Services;
   using Snap.Core.Common;

   /// <summary>
   /// The user's activity library: the server's items joined with the offline copy, activity
   /// downloads, and the players that run the activities.
   /// </summary>
   public interface IAtlasLibraryService
   {
      /// <summary>
      /// Raised when an activity download ends.
      /// </summary>
      event AtlasActivityDownloadedEventHandler ActivityDownloaded;

      /// <summary>
      /// Raised when the activity kept in the cached player changes (null when there is none).
      /// </summary>
      event AtlasActivityEventHandler CachedPlayerActivityUpdated;

      long GetRootFolderId();

      Task<AtlasLibraryFolderInfo> FetchFolderInfo(long folderId, bool showActivities, bool useSearchCache, CultureInfo language, Action<AtlasLibraryFetchState> fetchStateCallback, CancellationToken cancellationToken);

      Task<IAtlasLibraryActivity> FetchActivity(long activityId, Action<AtlasLibraryFetchState> fetchStateCallback, CancellationToken cancellationToken);

      Task<IBritezaImage> GetThumbnailForItem(IAtlasLibraryItem item, CancellationToken cancellationToken);

      /// <summary>
      /// Starts the download; its end is told through <see cref="ActivityDownloaded"/>.
      /// </summary>
      void DownloadActivity(IAtlasLibraryActivity activity, CancellationToken cancellationToken);

      void MarkActivityAvailableOffline(long activityId, bool availableOffline);

      IAtlasLibraryActivity GetCachedPlayerActivity();

      IBritezaImage GetCachedPlayerScreenshot();

      IBritezaAtlasPlayer FactoryPlayer(IBritezaAtlasPlayerDelegate playerDelegate, IBritezaAtlasRenderer renderer, IAtlasPlayerPlatformService platformService, ILanguageModel languageModel, IAtlasLibraryActivity activity, bool usesCachePlayer);

      void RecyclePlayer(IBritezaAtlasPlayer player, IBritezaAtlasPlayerDelegate playerDelegate, IBritezaAtlasRenderer renderer, IAtlasPlayerPlatformService platformService, ILanguageModel languageModel);

      void DisposePlayer(IBritezaAtlasPlayer player);
   }
}
