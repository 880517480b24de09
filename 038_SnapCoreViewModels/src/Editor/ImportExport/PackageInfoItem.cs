/*
 * Wraps either a downloadable package or a share request as a list item for binding. Each
 * constructor copies the source fields once and builds show-info, show-sync-info and delete
 * commands that hand this item to the callback. Text shown to the user is rebuilt by Localize,
 * which each constructor calls last and a group can call again later. Sync and delete wording and
 * the sync image come from the callback, and the package type comes from matching a file
 * extension.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

using MvvmCross.Commands;

using PropertyChanged;

using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.Services.Impl;

namespace Snap.Core.ViewModels.Editor.ImportExport
{
    public class PackageInfoItem : ILocalizable, INotifyPropertyChanged
    {
        private readonly IPackageInfoItemCallback _callback;
        private readonly string _displayTextKey;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// -1 marks an item not built from a share request; only the share-request constructor sets
        /// another value.
        /// </summary>
        public int ShareRequestId { get; } = -1;

        /// <summary>
        /// Used for message items, which have no package data, so DisplayText comes only from the
        /// key and the commands stay null. The callback must still be non-null because Localize
        /// asks it for sync and delete text.
        /// </summary>
        protected PackageInfoItem(string displayTextKey, IPackageInfoItemCallback callback)
        {
            _callback = callback;
            _displayTextKey = displayTextKey;
            Localize();
        }

        public PackageInfoItem(DownloadablePackageInfo packageInfo, IPackageInfoItemCallback callback)
        {
            _callback           = callback;
            Name = DisplayText  = packageInfo.Title;
            Id                  = packageInfo.Id;
            UserDescription     = packageInfo.Description;
            // An owner sees no sharer. Otherwise the owner name goes into SharedBy, which Localize
            // turns into SharedByText.
            SharedBy            = packageInfo.IsOwner ? null : packageInfo.Owner;
            // A linked user document id is what marks a downloadable package as synced.
            SyncEnabled         = packageInfo.UserDocumentId != null;
            IsSyncOwner         = packageInfo.IsOwner;
            IsShareRequest      = false;
            // The sync image is requested only after the sync and share flags are set, so the
            // callback can read them from this item.
            SyncImage           = callback.GetSyncImage(this);
            DateCreated         = packageInfo.DateCreatedUtc.ToLocalTime();

            ShowInfoCommand = new MvxCommand(() => callback.RequestShowInfo(this));
            // Can-execute reads SyncEnabled, which is fixed after construction, so the command is
            // enabled or disabled for the item's whole life.
            ShowSyncInfoCommand = new MvxCommand(() => callback.RequestShowSyncInfo(this), () => SyncEnabled);
            DeletePackageCommand = new MvxCommand(() => callback.RequestDeleteAsync(this));

            // Path.GetExtension keeps the leading dot, e.g. "a.b.x" gives ".x", and that value is
            // what gets compared with the service's extension constants.
            PackageType = ToPackageType(Path.GetExtension(packageInfo.Filename));
            // Localize must run last because it reads the description, sharer and sync fields set
            // above and passes this item to the callback.
            Localize();
        }

        public PackageInfoItem(ShareRequest shareRequest, IPackageInfoItemCallback callback)
        {
            _callback = callback;
            Name = DisplayText  = shareRequest.Title;
            Id                  = shareRequest.PageSetId;
            UserDescription     = shareRequest.Description;
            // Email is preferred, and the user name is used only when email is null, not when it
            // is empty.
            SharedBy            = shareRequest.ShareFromUserEmail ?? shareRequest.ShareFromUsername;
            ShareRequestId      = shareRequest.PageSetShareRequestId;
            // Only the share_sync action makes the request a sync share; any other action leaves
            // SyncEnabled false.
            SyncEnabled         = (shareRequest.Action == ShareActions.share_sync);
            IsSyncOwner         = false;
            IsShareRequest      = true;
            SyncImage           = callback.GetSyncImage(this);
            DateCreated         = shareRequest.DateSharedUtc.ToLocalTime();

            ShowInfoCommand = new MvxCommand(() => callback.RequestShowInfo(this));
            ShowSyncInfoCommand = new MvxCommand(() => callback.RequestShowSyncInfo(this), () => SyncEnabled);
            DeletePackageCommand = new MvxCommand(() => callback.RequestDeleteAsync(this));

            // Share requests carry the extension directly, while downloads take it from the file
            // name.
            PackageType = ToPackageType(shareRequest.FileExtension);
            Localize();
        }

        public string DisplayText
        {
            get; private set;
        }

        public string Id { get; }

        public string Name { get; }

        public string UserDescription { get; }

        public string DescriptionText { get; private set; }

        public string SharedBy { get; }

        public string SharedByText { get; private set; }

        public string SyncInfoText { get; private set; }

        public bool SyncEnabled { get; }

        public bool IsSyncOwner { get; }

        public bool IsShareRequest { get; }

        public bool IsNonSyncShareRequest => IsShareRequest && !SyncEnabled;

        public bool IsSyncShareRequest => IsShareRequest && SyncEnabled;

        /// <summary>
        /// "g" formats with the current culture's short date and short time pattern.
        /// </summary>
        public string DateCreatedText => DateCreated.ToString("g");

        public DateTime DateCreated { get; }

        public IMvxCommand ShowSyncInfoCommand { get; }

        public IMvxCommand ShowInfoCommand { get; }

        public IMvxCommand DeletePackageCommand { get; }

        public string DeleteText { get; private set; }

        public IBritezaImage InfoImage => _callback.InfoImage;

        public IBritezaImage CheckmarkImage => _callback.CheckmarkImage;

        public IBritezaImage SyncImage { get; }

        public bool IsSelected { get; set; }

        public ImportExportType PackageType { get; }

        /// <summary>
        /// Can be called again after the culture changes to refresh every derived string, including
        /// the text the callback supplies.
        /// </summary>
        public void Localize()
        {
            // Only key-based items translate DisplayText; package items keep the title they were
            // built with.
            if (!(_displayTextKey is null))
            {
                DisplayText = Localizer.Instance.Localize(_displayTextKey, Strings.Culture);
            }

            // A null or empty description falls back to a localized placeholder, and a null or
            // empty sharer gives an empty string instead of a formatted "shared by" line.
            DescriptionText = !string.IsNullOrEmpty(UserDescription) ? UserDescription : Strings.NoDescriptionAvailable;
            SharedByText    = !string.IsNullOrEmpty(SharedBy) ? string.Format(Strings.SharedByFormat, SharedBy) : string.Empty;

            SyncInfoText    = _callback.GetSyncInfoText(this);
            DeleteText      = _callback.GetDeleteText(this);
        }

        /// <summary>
        /// Matching ignores case, so ".X" and ".x" map to the same type, and the checks run in
        /// order, so the first constant that matches wins.
        /// </summary>
        private ImportExportType ToPackageType(string fileExtension)
        {
            if (string.Equals(fileExtension, LocalUserService.PageSetFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                return ImportExportType.PageSet;
            }
            if (string.Equals(fileExtension, LocalUserService.PageBundleFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                return ImportExportType.Pages;
            }
            if (string.Equals(fileExtension, LocalUserService.UserBackupExtension, StringComparison.OrdinalIgnoreCase))
            {
                return ImportExportType.User;
            }

            // A null or unknown extension asserts in debug builds and falls back to PageSet in all
            // builds.
            Debug.Assert(false, $"Cannot determine package type for extension {fileExtension}");
            return ImportExportType.PageSet;
        }
    }
}
