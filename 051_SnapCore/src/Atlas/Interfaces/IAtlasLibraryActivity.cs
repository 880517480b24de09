namespace Snap.Core.Atlas.Interfaces
{
   using System;
   using System.ComponentModel;
   using Internal;

   /// <summary>
   /// A library activity and its local state: offline flag, download state and progress, last access.
   /// </summary>
   public interface IAtlasLibraryActivity : IAtlasLibraryItem, IAtlasLibraryActivityDescriptor, INotifyPropertyChanged
   {
      /// <summary>
      /// Where the downloaded activity is stored.
      /// </summary>
      Uri LocalUri { get; }

      /// <summary>
      /// The user asked to keep the activity for offline use.
      /// </summary>
      bool AvailableOffline { get; set; }

      bool AvailableOfflineAndLocal { get; }

      bool DownloadInProgress { get; }

      AtlasLibraryActivityState State { get; set; }

      long AccessedUtcTicks { get; set; }

      int DownloadPercent { get; }
   }
}
