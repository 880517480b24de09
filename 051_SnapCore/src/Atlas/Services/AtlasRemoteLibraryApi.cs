/*
 * Wraps two REST clients generated by Refit, one over each HTTP client provider's ActiveClient,
 * and forwards each call to one of them. The Snap client handles user integration, content copy
 * status and the activity, folder and activity set listings. The Bmo client handles activity
 * conversion and activity set contents. Each client is rebuilt whenever its provider reports an
 * ActiveClient change, so calls after a switch go to the new HttpClient. Dispose drops both change
 * subscriptions.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Refit;
using Snap.Core.Atlas.Models;
using Snap.Core.Atlas.Models.Internal;
using Snap.Core.Services;
using Snap.Core.WeakSubscription;

namespace Snap.Core.Atlas.Services
{
    public sealed class AtlasRemoteLibraryApi : IDisposable
    {
        /// <summary>
        /// Built once for the type and shared by both clients' serializers across all instances.
        /// </summary>
        static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new AtlasLibraryItemDefaultContractResolver()
        };

        readonly IAtlasBmServicesHttpClientProvider _atlasBmoHttpClientProvider;
        readonly IAtlasSnapServicesHttpClientProvider _atlasSnapHttpClientProvider;

        /// <summary>
        /// Replaced wholesale in the change handlers; each forwarding method uses whichever
        /// instance is current at call time.
        /// </summary>
        IAtlasBmoRemoteLibraryApi _atlasBmoRemoteLibraryApi;
        IAtlasSnapRemoteLibraryApi _atlasSnapRemoteLibraryApi;
        /// <summary>
        /// The subscriptions are held only so Dispose can end them.
        /// </summary>
        IDisposable _bmoClientChangedSubscription;

        IDisposable _snapClientChangedSubscription;

        public AtlasRemoteLibraryApi(IAtlasSnapServicesHttpClientProvider atlasSnapHttpClientProvider, IAtlasBmServicesHttpClientProvider atlasBmoHttpClientProvider)
        {
            _atlasSnapHttpClientProvider = atlasSnapHttpClientProvider;
            // Subscribes first, then calls the handler directly so a client exists before any
            // method runs, even if the provider never reports a change.
            _snapClientChangedSubscription = _atlasSnapHttpClientProvider.SafeWeakSubscribe<HttpClient>(nameof(IAtlasSnapServicesHttpClientProvider.ActiveClient), OnSnapHttpClientChanged);
            OnSnapHttpClientChanged(this, null);

            _atlasBmoHttpClientProvider = atlasBmoHttpClientProvider;
            _bmoClientChangedSubscription = _atlasBmoHttpClientProvider.SafeWeakSubscribe<HttpClient>(nameof(IAtlasBmServicesHttpClientProvider.ActiveClient), OnBmoHttpClientChanged);
            OnBmoHttpClientChanged(this, null);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public Task IntegrateUserAsync(CancellationToken cancellationToken = default)
        {
            return _atlasSnapRemoteLibraryApi.IntegrateUserAsync(cancellationToken);
        }

        public Task<ContentCopyStatus> GetContentCopyStatusAsync(CancellationToken cancellationToken = default)
        {
            return _atlasSnapRemoteLibraryApi.GetContentCopyStatusAsync(cancellationToken);
        }

        public Task<List<AtlasLibraryActivityDescriptor>> GetActivitiesAsync(CancellationToken cancellationToken = default)
        {
            return _atlasSnapRemoteLibraryApi.GetActivitiesAsync(cancellationToken);
        }

        public Task<List<AtlasLibraryFolderDescriptor>> GetFoldersAsync(CancellationToken cancellationToken = default)
        {
            return _atlasSnapRemoteLibraryApi.GetFoldersAsync(cancellationToken);
        }

        public Task<List<AtlasLibraryActivitySetDescriptor>> GetActivitySetsAsync(CancellationToken cancellationToken = default)
        {
            return _atlasSnapRemoteLibraryApi.GetActivitySetsAsync(cancellationToken);
        }

        /// <summary>
        /// Activity-specific calls go through the Bmo client, unlike the listing calls above.
        /// </summary>
        public Task ConvertActivityAsync(long activityId, CancellationToken cancellationToken = default)
        {
            return _atlasBmoRemoteLibraryApi.ConvertActivityAsync(activityId, cancellationToken);
        }

        public Task<ActivityConversionStatus> GetActivityConversionStatusAsync(long activityId, CancellationToken cancellationToken = default)
        {
            return _atlasBmoRemoteLibraryApi.GetActivityConversionStatusAsync(activityId, cancellationToken);
        }

        public Task<ActivitySetActivityList> GetActivitySetActivitiesAsync(long activitySetId, CancellationToken cancellationToken = default)
        {
            return _atlasBmoRemoteLibraryApi.GetActivitySetActivitiesAsync(activitySetId, cancellationToken);
        }

        /// <summary>
        /// The null-conditional calls plus nulling the fields make a second Dispose a no-op; the
        /// generated clients are left as they are.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing)
            {
                _snapClientChangedSubscription?.Dispose();
                _snapClientChangedSubscription = null;

                _bmoClientChangedSubscription?.Dispose();
                _bmoClientChangedSubscription = null;
            }
        }

        void OnSnapHttpClientChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // A fresh settings object and client are built on each change; the HttpClient comes
            // from the provider, and this class never disposes it.
            RefitSettings refitSettings = new RefitSettings(new NewtonsoftJsonContentSerializer(JsonSettings));
            _atlasSnapRemoteLibraryApi = RestService.For<IAtlasSnapRemoteLibraryApi>(_atlasSnapHttpClientProvider.ActiveClient, refitSettings);
        }

        void OnBmoHttpClientChanged(object sender, PropertyChangedEventArgs e)
        {
            RefitSettings refitSettings = new RefitSettings(new NewtonsoftJsonContentSerializer(JsonSettings));
            _atlasBmoRemoteLibraryApi = RestService.For<IAtlasBmoRemoteLibraryApi>(_atlasBmoHttpClientProvider.ActiveClient, refitSettings);
        }
    }

    /// <summary>
    /// Response body for GetActivityConversionStatusAsync, filled through the shared JSON settings;
    /// values pass through here without checks.
    /// </summary>
    public class ActivityConversionStatus
    {
        public string Status { get; set; }
        public double Progress { get; set; }
        public string StatusMessage { get; set; }
        public string SasUri { get; set; }
        public int ErrorCode { get; set; }
        public DateTime StatusTimeUtc { get; set; }
    }
    /// <summary>
    /// Response body for GetContentCopyStatusAsync.
    /// </summary>
    public class ContentCopyStatus
    {
        public string UserId { get; set; }
        public string Status { get; set; }
        public long FolderId { get; set; }
    }
    /// <summary>
    /// Wrapper for GetActivitySetActivitiesAsync responses; Activities stays null when the response
    /// lacks it.
    /// </summary>
    public class ActivitySetActivityList
    {
        public List<AtlasLibraryActivityDescriptor> Activities { get; set; }
    }
}
