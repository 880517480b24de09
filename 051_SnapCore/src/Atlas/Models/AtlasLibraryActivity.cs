/*
 * A library activity with local, observable state layered on its descriptor. It adds where the
 * activity is stored locally, whether it is kept offline, its lifecycle state, last-access ticks,
 * download progress and a validity flag. Each setter returns early when the value is unchanged, so
 * listeners only hear about real changes. Computed flags are announced from the setters of the
 * fields they read, so bindings on them stay current. CopyFrom reuses those setters, which means
 * refreshing from another instance notifies only the properties that differ.
 */
namespace Snap.Core.Atlas.Models
{
   using System;
   using System.ComponentModel;
   using System.Runtime.CompilerServices;
   using global::Newtonsoft.Json;
   using Interfaces;
   using Interfaces.Internal;
   using Internal;

   public class AtlasLibraryActivity : AtlasLibraryActivityDescriptor, IAtlasLibraryActivity, INotifyPropertyChanged
   {
      private Uri _localUri;
      private bool _availableOffline;
      private AtlasLibraryActivityState _state;
      private long _accessedUtcTicks;
      private int _downloadPercent;
      /// <summary>
      /// Starts as true, so a newly built or deserialized activity counts as valid until something
      /// clears it.
      /// </summary>
      private bool _isValid = true;

      public AtlasLibraryActivity(IAtlasLibraryActivityDescriptor activityDescriptor)
         : base(activityDescriptor)
      {
      }

      public AtlasLibraryActivity(long id, long parentFolderId, string name, Uri thumbnailUri, string ownerEmailAddress, DateTime lastUpdatedEst)
         : base(id, parentFolderId, name, thumbnailUri, ownerEmailAddress, lastUpdatedEst)
      {
      }

      public AtlasLibraryActivity()
      {
      }

      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Derived from two stored values and not serialized. It changes only through the
      /// AvailableOffline and State setters, which raise its notification.
      /// </summary>
      [JsonIgnore]
      public bool AvailableOfflineAndLocal => AvailableOffline && State == AtlasLibraryActivityState.Local;

      [JsonIgnore]
      public bool DownloadInProgress => State == AtlasLibraryActivityState.DownloadInProgress;

      [JsonIgnore]
      public Uri LocalUri
      {
         get => _localUri;
         set
         {
            // Uri overloads ==, so two Uri instances with the same value count as equal here and
            // raise no event.
            if (_localUri == value) { return; }
            _localUri = value;
            OnPropertyChanged(nameof(LocalUri));
         }
      }

      public bool AvailableOffline
      {
         get => _availableOffline;
         set
         {
            if (_availableOffline == value) { return; }
            _availableOffline = value;
            // The derived flag is notified before the property itself. A handler reacting to
            // AvailableOffline therefore already sees the updated derived flag.
            OnPropertyChanged(nameof(AvailableOfflineAndLocal));
            OnPropertyChanged(nameof(AvailableOffline));
         }
      }

      public AtlasLibraryActivityState State
      {
         get => _state;
         set
         {
            if (_state == value) { return; }
            _state = value;
            // A change of State can flip both derived flags, so both are announced. For example,
            // going from DownloadInProgress to Local turns DownloadInProgress false and may turn
            // AvailableOfflineAndLocal true.
            OnPropertyChanged(nameof(AvailableOfflineAndLocal));
            OnPropertyChanged(nameof(DownloadInProgress));
            OnPropertyChanged(nameof(State));
         }
      }

      public long AccessedUtcTicks
      {
         get => _accessedUtcTicks;
         set
         {
            if (_accessedUtcTicks == value) { return; }
            _accessedUtcTicks = value;
            OnPropertyChanged(nameof(AccessedUtcTicks));
         }
      }

      [JsonIgnore]
      public int DownloadPercent
      {
         get => _downloadPercent;
         set
         {
            if (_downloadPercent == value) { return; }
            _downloadPercent = value;
            OnPropertyChanged(nameof(DownloadPercent));
         }
      }

      [JsonIgnore]
      public bool IsValid
      {
         get => _isValid;
         set
         {
            if (_isValid == value) { return; }
            _isValid = value;
            OnPropertyChanged(nameof(IsValid));
         }
      }

      public override void CopyFrom(IAtlasLibraryItemDescriptor otherItemDescriptor)
      {
         base.CopyFrom(otherItemDescriptor);
         // The descriptor fields are always copied by the base chain. The local fields are copied
         // only when the source is also an AtlasLibraryActivity; a plain descriptor leaves them
         // untouched.
         if (otherItemDescriptor is AtlasLibraryActivity otherLibraryActivity)
         {
            // Assigning through the setters, not the fields, raises PropertyChanged for each value
            // that actually differs.
            LocalUri = otherLibraryActivity.LocalUri;
            AvailableOffline = otherLibraryActivity.AvailableOffline;
            State = otherLibraryActivity.State;
            AccessedUtcTicks = otherLibraryActivity.AccessedUtcTicks;
            DownloadPercent = otherLibraryActivity.DownloadPercent;
            IsValid = otherLibraryActivity.IsValid;
         }
      }

      /// <summary>
      /// Raises nothing when no handler is attached. Callers name the property explicitly, since
      /// CallerMemberName would only give the name of the setter's own property.
      /// </summary>
      protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
   }
}
