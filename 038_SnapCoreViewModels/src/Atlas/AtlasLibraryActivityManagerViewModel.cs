/*
 * Shows a modal list of Atlas library activities and lets the user flip whether each one is kept
 * available offline. One public constructor loads a folder's activities in the background, and the
 * other shows a single given activity. Both chain to a private constructor that resolves the
 * services, subscribes to the user's library service for download results, builds the commands and
 * images and sets the localized texts. Toggling an activity goes straight to that user's library
 * service, and failed downloads come back as queued UI notifications. A lifetime cancellation
 * source is cancelled when the modal closes or is disposed, which stops a folder fetch still in
 * flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Atlas;
using Snap.Core.Atlas.Interfaces;
using Snap.Core.Atlas.Models;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Atlas
{
    public sealed class AtlasLibraryActivityManagerViewModel : ModalViewModel, ILocalizable, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IUINotificationPublishingService _notificationService;
        private readonly AtlasLibrary _atlasLibrary;
        private readonly IAtlasLibraryService _atlasLibraryService;
        private readonly ILanguageModel _languageModel;
        /// <summary>
        /// Its token is passed into the folder fetch, so cancelling it on close or disposal
        /// abandons a pending request.
        /// </summary>
        private readonly CancellationTokenSource _lifetimeCts;

        /// <summary>
        /// Lets Dispose(bool) run its cleanup once; any later call returns at once.
        /// </summary>
        private bool _disposed;

        protected override void OnClosing(ModalResult result)
        {
            base.OnClosing( result );

            // Cancelling here stops a folder fetch that is still running as soon as the modal
            // closes, even if Dispose is never called.
            this._lifetimeCts?.Cancel();
        }

        // Activities
        private IEnumerable<IAtlasLibraryActivity> _activities;
        public IEnumerable<IAtlasLibraryActivity> Activities
        {
            get => this._activities;
            private set
            {
                // Equals compares the sequences by reference for lists, so assigning a new list
                // with the same items still raises a change.
                if (Equals( this._activities, value ))
                    return;
                this._activities = value;
                this.RaisePropertyChanged( () => this.Activities );
            }
        }

        // NoActivities
        private bool _noActivities;
        public bool NoActivities
        {
            get => this._noActivities;
            private set
            {
                if (this._noActivities == value)
                    return;
                this._noActivities = value;
                this.RaisePropertyChanged( () => this.NoActivities );
            }
        }

        // TitleText
        private string _titleText;
        public string TitleText
        {
            get => this._titleText;
            private set
            {
                if (string.Equals( this._titleText, value, StringComparison.Ordinal ))
                    return;
                this._titleText = value;
                this.RaisePropertyChanged( () => this.TitleText );
            }
        }

        // NoActivitiesText
        private string _noActivitiesText;
        public string NoActivitiesText
        {
            get => this._noActivitiesText;
            private set
            {
                if (string.Equals( this._noActivitiesText, value, StringComparison.Ordinal ))
                    return;
                this._noActivitiesText = value;
                this.RaisePropertyChanged( () => this.NoActivitiesText );
            }
        }
        
        // FetchingContents
        private bool _fetchingContents;
        public bool FetchingContents
        {
            get => this._fetchingContents;
            private set
            {
                if (this._fetchingContents == value)
                    return;
                this._fetchingContents = value;
                this.RaisePropertyChanged( () => this.FetchingContents );
            }
        }

        // CloseCommand
        public IMvxCommand CloseCommand { get; }

        // CloseImage
        public IBritezaImage CloseImage { get; }

        // AvailableOfflineImage
        public IBritezaImage AvailableOfflineImage { get; }

        // UpdateActivityAvailableOfflineCommand
        public IMvxCommand<IAtlasLibraryActivity> UpdateActivityAvailableOfflineCommand { get; }

        /// <summary>
        /// Starts the folder load without awaiting it, with the logger passed to FireAndForget. The
        /// chained constructor has already set _logger and the services PopulateActivities uses.
        /// Until the load ends, Activities is null and FetchingContents is true.
        /// </summary>
        public AtlasLibraryActivityManagerViewModel(long folderId, IUser user, ILanguageModel languageModel,
            Action<ModalResult> resultAction) : this( user, languageModel, resultAction )
        {
            this.PopulateActivities( folderId, languageModel ).FireAndForget( this._logger );
        }

        /// <summary>
        /// Shows one known activity and does no fetch, so FetchingContents and NoActivities keep
        /// their default false.
        /// </summary>
        public AtlasLibraryActivityManagerViewModel(IAtlasLibraryActivity activity, IUser user,
            ILanguageModel languageModel, Action<ModalResult> resultAction) : this( user, languageModel, resultAction)
        {
            this.Activities = new List<IAtlasLibraryActivity> { activity };
        }

        /// <summary>
        /// The logger, notification service and AtlasLibrary come from the container, but the
        /// library service comes from the given user, so offline toggles apply to that user's
        /// library.
        /// </summary>
        private AtlasLibraryActivityManagerViewModel(IUser user, ILanguageModel languageModel,
            Action<ModalResult> resultAction) : base( resultAction )
        {
            this._logger = CoreIoc.Provider.Resolve<ILogger<AtlasLibraryActivityManagerViewModel>>();
            this._notificationService = CoreIoc.Provider.Resolve<IUINotificationPublishingService>();

            this._atlasLibrary = CoreIoc.Provider.Resolve<AtlasLibrary>();
            this._atlasLibraryService = user.AtlasLibraryService;
            // Removed in Dispose(bool); until then the service's event holds a reference to this
            // view model.
            this._atlasLibraryService.ActivityDownloaded += this.OnActivityDownloaded;

            this._languageModel = languageModel;
            this._lifetimeCts = new CancellationTokenSource();

            this.CloseCommand = new MvxCommand( () => this.Close( ModalResult.Cancel ) );
            this.UpdateActivityAvailableOfflineCommand = new MvxCommand<IAtlasLibraryActivity>( this.OnUpdateActivityAvailableOffline );

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            this.CloseImage = resourceService.GetImage( "exit_black.emf" );
            this.AvailableOfflineImage = resourceService.GetImage( "boardmaker_available_offline.emf" );

            // Runs last so the texts use the language model stored above.
            this.Localize();
        }

        public void Dispose()
        {
            this.Dispose( true );
        }

        public void Localize()
        {
            this.TitleText = Localizer.Instance.Localize( "BoardmakerActivityManagerTitle", this._languageModel.CultureInfo );
            this.NoActivitiesText = Localizer.Instance.Localize( "BoardmakerActivityManagerNoActivities", this._languageModel.CultureInfo );
        }

        /// <summary>
        /// Forwards the requested state to the user's library service; the command handler below
        /// calls it with the activity's current flag negated.
        /// </summary>
        public void UpdateActivityAvailableOffline( long activityId, bool availableOffline )
        {
            this._atlasLibraryService.MarkActivityAvailableOffline( activityId, availableOffline );
        }

        /// <summary>
        /// Turns the fetching flag on and runs the folder fetch through TryAtlasOperation with the
        /// lifetime token. On failure it falls back to an empty list, so the empty-state text
        /// shows. On success Activities is a lazy OfType filter over the folder contents that keeps
        /// only IAtlasLibraryActivity items. For example, a folder holding 3 activities and 2 other
        /// items yields 3 activities and sets NoActivities to false.
        /// </summary>
        private async Task PopulateActivities( long folderId, ILanguageModel languageModel )
        {
            this.FetchingContents = true;

            var result = await this._atlasLibrary.TryAtlasOperation( () =>
            {
                return this._atlasLibraryService.FetchFolderInfo( folderId, showActivities: false, useSearchCache: false, languageModel.CultureInfo, fetchStateCallback: null, this._lifetimeCts.Token );
            } );

            if (!result.Success)
            {
                this.Activities = new List<IAtlasLibraryActivity>();
            }
            else
            {
                var info = result.Value;
                var results = info.Contents.OfType<IAtlasLibraryActivity>();
                this.Activities = results;
            }

            // Any() runs the filter once to decide whether the empty-state text is shown; this
            // happens before the fetching flag is cleared.
            this.NoActivities = !this.Activities.Any();
            this.FetchingContents = false;
        }

        /// <summary>
        /// Shows a notification only for an error that was not a cancellation. A download with no
        /// error, or a cancelled one, is ignored. The error's message key is localized with
        /// Strings.Culture.
        /// </summary>
        private void OnActivityDownloaded(IAtlasLibraryActivity activity, BritezaError error, bool wasCancelled)
        {
            if (error != null && !wasCancelled)
            {
                var errorMessage = Localizer.Instance.Localize( error.ErrorMessageKey, Strings.Culture );
                this._notificationService.QueueNotification( UINotification.Create( errorMessage ) );
            }
        }
        
        /// <summary>
        /// The command parameter is null-checked; the activity's current flag is flipped, so true
        /// becomes a request to mark it not available offline.
        /// </summary>
        private void OnUpdateActivityAvailableOffline(IAtlasLibraryActivity activity)
        {
            if (activity != null)
                this.UpdateActivityAvailableOffline( activity.Id, !activity.AvailableOffline );
        }

        /// <summary>
        /// _disposed is set first so a repeat call does nothing. The token source is cancelled
        /// before it is disposed so a running fetch is signalled, and then the download handler is
        /// removed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this._disposed)
                return;
            this._disposed = true;
            
            if (disposing)
            {
                this._lifetimeCts.Cancel();
                this._lifetimeCts.Dispose();

                if (this._atlasLibraryService != null)
                {
                    this._atlasLibraryService.ActivityDownloaded -= this.OnActivityDownloaded;
                }
            }
        }
    }
}
