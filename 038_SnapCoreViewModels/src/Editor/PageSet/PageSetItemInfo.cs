using System;
using System.ComponentModel;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    /// <summary>
    /// Information to be displayed about a page set within a list.
    /// </summary>
    public class PageSetItemInfo : MvxNotifyPropertyChanged, IDisposable, ILocalizable
    {
        private readonly IPageSetItemCallback _callback;
        private readonly IPageSetDescriptor _pageSetDescriptor;

        private string _sharedBy;
        private IDisposable _pageSetSubscription;
        private IDisposable _titleSubscription;

        private bool _canDelete;
        private bool _syncEnabled;
        private string _sharedByText;
        private string _syncInfoText;
        private IBritezaImage _syncImage;
        private bool _showSyncError;

        /// <summary>
        /// Initializes a new instance of the <see cref="PageSetItemInfo" /> class.
        /// </summary>
        /// <param name="pageSetDescriptor">The page set descriptor to get data from.</param>
        /// <param name="callback">Callback for custom behaviors.</param>
        public PageSetItemInfo(IPageSetDescriptor pageSetDescriptor, IPageSetItemCallback callback)
        {
            _pageSetDescriptor = pageSetDescriptor;
            _callback = callback;

            // The subscription is kept so Dispose can end it. Title is computed from the
            // descriptor, so its changes must be forwarded.
            _titleSubscription = _pageSetDescriptor.SafeWeakSubscribe<string>(nameof(_pageSetDescriptor.FriendlyName), OnFriendlyNameChanged);
            // Recomputes CanDelete whenever the current user's page set changes, so an entry
            // becomes deletable once the user switches away from it.
            _pageSetSubscription = callback.CurrentUser.SafeWeakSubscribe<Snap.Core.EntityModel.PageSet>(nameof(IUser.PageSet), OnPageSetChanged);

            // Whether this can run depends on CanDelete. UpdateCanDelete raises the change that
            // makes bound controls query it again.
            DeleteCommand = new MvxCommand(() => { callback.RequestDelete(this); }, () => CanDelete);
            EditInfoCommand = new MvxCommand(() => { callback.RequestEdit(_pageSetDescriptor); });
            SaveCommand = new MvxCommand(() => { callback.RequestSave(_pageSetDescriptor); });
            ShareCommand = new MvxCommand(() => { callback.RequestShare(_pageSetDescriptor); });
            ShowSyncInfoCommand = new MvxCommand(() => { callback.RequestShowSyncInfo(this); });

            // Must run after DeleteCommand is assigned, because UpdateCanDelete calls
            // DeleteCommand.RaiseCanExecuteChanged.
            UpdateCanDelete();
            UpdateSyncInfo();
        }

        /// <summary>
        /// Gets a descriptor for the page set to provide access to data.
        /// </summary>
        public IPageSetDescriptor Descriptor => _pageSetDescriptor;

        /// <summary>
        /// Gets a title for the page set.
        /// </summary>
        public string Title => _pageSetDescriptor.FriendlyName;

        /// <summary>
        /// Gets a value indicating whether the delete command is valid.
        /// </summary>
        public bool CanDelete
        {
            get => _canDelete;
            private set
            {
                if (_canDelete == value)
                {
                    return;
                }

                _canDelete = value;
                RaisePropertyChanged(() => CanDelete);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this page set is being synced.
        /// </summary>
        public bool SyncEnabled
        {
            get => _syncEnabled;
            private set
            {
                if (_syncEnabled == value)
                {
                    return;
                }

                _syncEnabled = value;
                RaisePropertyChanged(() => SyncEnabled);
            }
        }

        /// <summary>
        /// Gets text to describe where the page set is shared from.
        /// </summary>
        public string SharedByText
        {
            get => _sharedByText;
            private set
            {
                // Ordinal comparison, so only an exact text change raises a notification.
                if (string.Equals(_sharedByText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _sharedByText = value;
                RaisePropertyChanged(() => SharedByText);
            }
        }

        /// <summary>
        /// Gets text to describe the sync state.
        /// </summary>
        public string SyncInfoText
        {
            get => _syncInfoText;
            private set
            {
                if (string.Equals(_syncInfoText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _syncInfoText = value;
                RaisePropertyChanged(() => SyncInfoText);
            }
        }

        /// <summary>
        /// Gets a command to delete this page set.
        /// </summary>
        public IMvxCommand DeleteCommand { get; }

        /// <summary>
        /// Gets a command to edit this page set.
        /// </summary>
        public IMvxCommand EditInfoCommand { get; }

        /// <summary>
        /// Gets the command for saving this page set.
        /// </summary>
        public IMvxCommand SaveCommand { get; }

        /// <summary>
        /// Gets the command for sharing this page set.
        /// </summary>
        public IMvxCommand ShareCommand { get; }

        /// <summary>
        /// Gets the command for showing information about syncing.
        /// </summary>
        public IMvxCommand ShowSyncInfoCommand { get; }

        /// <summary>
        /// Gets the image for the edit command.
        /// </summary>
        public IBritezaImage EditImage => _callback.EditImage;

        /// <summary>
        /// Gets the image for the save command.
        /// </summary>
        public IBritezaImage SaveImage => _callback.SaveImage;

        /// <summary>
        /// Gets the image for the share command.
        /// </summary>
        public IBritezaImage ShareImage => _callback.ShareImage;

        /// <summary>
        /// Gets the image for the sync command.
        /// </summary>
        public IBritezaImage SyncImage
        {
            get => _syncImage;
            private set
            {
                // The static Equals also handles a null image on either side.
                if (Equals(_syncImage, value))
                {
                    return;
                }

                _syncImage = value;
                RaisePropertyChanged(() => SyncImage);
            }
        }

        /// <summary>
        /// Gets a checkmark image.
        /// </summary>
        public IBritezaImage CheckmarkImage => _callback.CheckmarkImage;

        /// <summary>
        /// Gets a value indicating whether sync error information should be displayed along with sharing info.
        /// </summary>
        public bool ShowSyncError
        {
            get => _showSyncError;

            private set
            {
                if (_showSyncError == value)
                {
                    return;
                }

                _showSyncError = value;
                RaisePropertyChanged(() => ShowSyncError);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The fields are nulled so calling Dispose again does nothing.
            _titleSubscription?.Dispose();
            _titleSubscription = null;

            _pageSetSubscription?.Dispose();
            _pageSetSubscription = null;

            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        public void Localize()
        {
            // Null or empty means there is no other owner to name, so the text is cleared rather
            // than formatted around an empty name.
            if (string.IsNullOrEmpty(_sharedBy))
            {
                SharedByText = null;
            }
            else
            {
                // An error state shows the owner wording instead of the shared wording. This reads
                // ShowSyncError, so that value must be current before this runs.
                SharedByText = ShowSyncError ? string.Format(Strings.OwnedByFormat, _sharedBy) : string.Format(Strings.SharedByFormat, _sharedBy);
            }
        }

        private void OnFriendlyNameChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Title has no backing field, so the descriptor's change is re-announced under this
            // name.
            RaisePropertyChanged(() => Title);
        }

        private void OnPageSetChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateCanDelete();
        }

        /// <summary>
        /// Update sync info based on this page set info's descriptor.
        /// </summary>
        public void UpdateSyncInfo()
        {
            SyncEnabled = _callback.IsSynced(_pageSetDescriptor);
            SyncImage = _callback.GetSyncImage(_pageSetDescriptor);
            // A plain field with no notification. The visible text changes only when Localize runs
            // below.
            _sharedBy = _callback.GetSyncOwnerEmailIfNotOwner(_pageSetDescriptor);
            SyncInfoText = _callback.GetSyncInfoText(_pageSetDescriptor);
            // Must be set before Localize, which picks the text format from it.
            ShowSyncError = _callback.SyncIsInErrorState(_pageSetDescriptor);
            Localize();
        }

        private void UpdateCanDelete()
        {
            // Cannot delete the current page set since that would break AAC.
            CanDelete = _callback.CurrentUser.PageSet != null && _callback.CurrentUser.PageSet.UniqueId != _pageSetDescriptor.UniqueId;
            // Raised on every call, even when CanDelete did not change. Also, CanDelete is false
            // for every entry while the user has no current page set.
            DeleteCommand.RaiseCanExecuteChanged();
        }
    }
}
