/*
 * Wraps two Refit-generated REST clients, one for ordinary requests and one for uploads. Both are
 * built from the HttpClient provider's active clients and rebuilt whenever the ActiveClient
 * property changes. The constructor captures the app name, version, OS and device identity once
 * from the IoC container, and most calls send these as request parameters. Uploads wrap the source
 * stream in a ProgressStream and link its token with the caller's. Downloads report request
 * failures through the progress callback and otherwise hand the response to HttpUtilities. Dispose
 * only ends the client-change subscription.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Refit;
using Snap.Core.EntityModel;
using Snap.Core.Http;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.WeakSubscription;
using Briteza.Device;
using Briteza.HardwareInfo;

namespace Snap.Core.Common
{
    // Not a Singleton! New Up as needed.
    public class QuadaDorApi : IDisposable
    {
        private static readonly Version DebugVersion = new Version(0,0,0,0);
        private static readonly Version MaxVersion = new Version(int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue);

        /// <summary>
        /// Static, so one resolved instance is shared by every QuadaDorApi. It is resolved the
        /// first time RetrieveAllVoices is read.
        /// </summary>
        private static IGlobalSettings _globalSettings;
        private static IGlobalSettings GlobalSettings => _globalSettings ?? (_globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>());

        private readonly string _applicationName;
        private readonly Version _appVersion;
        private readonly string _deviceId;
        private readonly string _deviceType;
        private readonly IHttpClientProvider _httpClientProvider;
        private readonly string _operatingSystem;
        /// <summary>
        /// Keeps the ActiveClient change handler attached. Dispose releases it and sets it to null,
        /// so a second Dispose does nothing.
        /// </summary>
        private IDisposable _clientChangedSubscription;
        /// <summary>
        /// Not readonly, because OnHttpClientChanged replaces it whenever the provider's active
        /// client changes. Calls in flight keep using the instance they started with.
        /// </summary>
        private IQuadaDorApi _quadaDorApi;
        /// <summary>
        /// Rebuilt together with _quadaDorApi, but from ActiveUploadClient, so uploads can go
        /// through a different HttpClient than other requests.
        /// </summary>
        private IQuadaDorUploadApi _quadaDorUploadApi;

        public QuadaDorApi(IHttpClientProvider httpClientProvider)
        {
            // Device and hardware details are read once here. Later changes are not seen by an
            // existing instance, which is one reason to create new instances as needed.
            DeviceInfo deviceInfo = CoreIoc.Provider.Resolve<IDevice>().GetInfo();
            IHardwareInfo hardwareInfo = CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo();
            _appVersion = CoreIoc.Provider.Resolve<IApplicationInfo>().GetVersion();
            _applicationName = CoreIoc.Provider.Resolve<ISnapAppIdentitiesDelegate>().QuadaDorAppName;
            _operatingSystem = deviceInfo.OperatingSystem.ToString();
            _deviceId = hardwareInfo.HardwareIdentifier.Identifier;
            _deviceType = hardwareInfo.GetMyTdDeviceType();

            _httpClientProvider = httpClientProvider;
            // OnHttpClientChanged is hooked to changes of the provider's ActiveClient property
            // only.
            _clientChangedSubscription = _httpClientProvider.SafeWeakSubscribe<HttpClient>(nameof(IHttpClientProvider.ActiveClient), OnHttpClientChanged);
            // Called once directly so both REST clients exist before any request method runs.
            // Without this, _quadaDorApi stays null until the first client change, and every call
            // throws NullReferenceException.
            OnHttpClientChanged(null, null);
        }

        /// <summary>
        /// URI used for all REST requests
        /// </summary>
        public  Uri BaseAddress => _httpClientProvider.ActiveClient.BaseAddress;

        /// <summary>
        /// True only when power-user mode is on and ShowAllVoices is set. GetVoicesAsyncInternal
        /// uses it when the caller gives no explicit flag.
        /// </summary>
        public bool RetrieveAllVoices => GlobalSettings.PowerUser.IsEnabled && GlobalSettings.PowerUser.ShowAllVoices;
        private static Version MaybeConvertDebugVersion(Version appVersion) => appVersion == DebugVersion ? MaxVersion : appVersion;

        
        /// <summary>
        /// Releases all unmanaged and managed resources.
        /// </summary>
        public void Dispose()
        {
            // The Refit clients and HttpClients are not disposed here. The HttpClients are
            // obtained through the provider.
            _clientChangedSubscription?.Dispose();
            _clientChangedSubscription = null;
        }

        
        public Task<QuadaDorUser> GetUser(string usernameOrEmailAddress, CancellationToken ct = default)
        {
            return _quadaDorApi.GetUser( usernameOrEmailAddress, ct);
        }

        public Task<UserLoginInfo> UserLoginAsync(string userNameOrEmailAddress, string password, CancellationToken ct = default)
        {
            // Form fields follow the OAuth 2.0 password grant: grant_type plus username and
            // password.
            var body = new Dictionary<string, object>
            {
                ["grant_type"] = "password",
                ["username"] = userNameOrEmailAddress,
                ["password"] = password,
            };
            return _quadaDorApi.UserLoginAsync(body, ct);
        }
        public Task CreateUserAccountAsync(string emailAddress, string password, CancellationToken ct = default)
        {
            var body = new Dictionary<string, object>
            {
                ["emailAddress"] = emailAddress,
                ["password"] = password,
            };
            return _quadaDorApi.CreateUserAccountAsync(body, ct);
        }

        public Task ResetPasswordAsync(string emailAddress, CancellationToken ct = default)
        {
            var body = new Dictionary<string, object>
            {
                ["emailAddress"] = emailAddress,
            };
            return _quadaDorApi.ResetPasswordAsync(body, ct);
        }

        // Symbol Set methods
        public Task<IReadOnlyList<DownloadableSymbolSetInfo>> GetSymbolSetsAsync(CancellationToken ct = default)
        {
            // Results are filtered by the app name and the device type captured in the
            // constructor.
            return _quadaDorApi.GetSymbolSetsAsync(_applicationName, _deviceType, ct);
        }
        public Task<IReadOnlyList<DownloadableSymbolSetDataInfo>> GetSymbolSetDataAsync(CancellationToken ct = default)
        {
            return _quadaDorApi.GetSymbolSetDataAsync(_applicationName, ct);
        }

        // Voice methods
        public Task<IReadOnlyList<DownloadableTtsVoiceInfo>> GetVoicesAsync(CancellationToken ct = default)
        {
            // Passes no flag, so the power-user settings decide whether non-released voices are
            // included.
            return GetVoicesAsyncInternal(ct: ct);
        }

        public Task<IReadOnlyList<DownloadableTtsVoiceInfo>> GetVoicesAsync(bool includeNonReleasedVoices, CancellationToken ct = default)
        {
            return GetVoicesAsyncInternal(includeNonReleasedVoices, ct);
        }

        private Task<IReadOnlyList<DownloadableTtsVoiceInfo>> GetVoicesAsyncInternal(bool? includeNonReleasedVoices = null, CancellationToken ct = default)
        {
            // A null flag falls back to RetrieveAllVoices. For example, with power user enabled
            // and ShowAllVoices set, a null becomes true.
            if (!includeNonReleasedVoices.HasValue)
                includeNonReleasedVoices = RetrieveAllVoices;
            var convertedVersion = MaybeConvertDebugVersion(_appVersion);
            // The flag sent is negated: includeNonReleasedVoices = true sends false, and false
            // sends true. The version string goes through the debug-version mapping first.
            return _quadaDorApi.GetVoicesAsync(_applicationName, _deviceType, convertedVersion.ToString(), !includeNonReleasedVoices.Value, ct);
        }

        public Task<IReadOnlyList<ApplicationUri>> GetApplicationUrisAsync(CancellationToken ct = default)
        {
            var convertedVersion = MaybeConvertDebugVersion(_appVersion);
            // Sends the current locale culture name of Strings, such as "en-US", along with the
            // mapped version and the OS name.
            return _quadaDorApi.GetApplicationUrisAsync(_applicationName, Snap.Core.Locale.Strings.Culture.Name, convertedVersion.ToString(), _operatingSystem, ct);
        }

        public Task<IReadOnlyList<StudentCenterActivity>> GetStudentCenterActivitiesAsync(CancellationToken ct = default)
        {
            return _quadaDorApi.GetStudentCenterActivitiesAsync(ct);
        }

        public Task<string> DecryptAppleReceiptAsync(byte[] receiptData, CancellationToken ct = default)
        {
            // The raw receipt bytes travel as a Base64 string, so an empty array sends an empty
            // string.
            var base64String = Convert.ToBase64String(receiptData);
            return _quadaDorApi.DecryptAppleReceiptAsync(base64String, ct);
        }

        // Purchase methods
        public Task UpdatePurchasesAsync(IReadOnlyList<string> purchasedProductIds, CancellationToken ct = default)
        {
            // Purchases are tied to the hardware identifier read in the constructor, not to any
            // user account.
            var purchases = new StorePurchases(_deviceId, purchasedProductIds);
            return _quadaDorApi.UpdatePurchasesAsync(_applicationName, purchases, ct);
        }

        public Task<QuadaDorStoreProductRequestResult>
            QuadaDorStoreRequestProducts(IEnumerable<string> productIds, string countryCode, CancellationToken ct = default)
        {
            return _quadaDorApi.QuadaDorStoreRequestProducts(new QuadaDorStoreRequestBody(productIds, countryCode), ct);
        }

        public Task<string> SetProductsPurchasedAndUpdateAttachmentAsync(IEnumerable<string> productIds,
            string deviceId, string storeDeviceId, string legacyDeviceId,
            string emailAddress = null, CancellationToken ct = default)
        {
            // All five identifiers are bundled into one request body. emailAddress may stay null.
            return _quadaDorApi.SetProductsPurchasedAndUpdateAttachmentAsync(new QuadaDorStoreMigratedProductInfo(productIds, deviceId, storeDeviceId, legacyDeviceId, emailAddress), ct);
        }

        // Pageset methods
        public Task<IReadOnlyList<DownloadablePackageInfo>> GetPageSetsAsync(CancellationToken ct = default)
        {
            return _quadaDorApi.GetPageSetsAsync(_applicationName, ct);
        }
        // Package methods
        public Task<IReadOnlyList<DownloadablePackageInfo>> GetPackagesAsync(CancellationToken ct = default)
        {
            return _quadaDorApi.GetPackagesAsync(_applicationName, ct);
        }
        // User Backup methods
        public Task<IReadOnlyList<DownloadablePackageInfo>> GetUserBackupsAsync(CancellationToken ct = default)
        {
            return _quadaDorApi.GetUserBackupsAsync(_applicationName, ct);
        }

        // Imports
        public async Task<DownloadablePackageInfo> UploadPageSetAsync(Stream stream, string fileName, string title, string description, CancellationToken ct = default, IOperationProgressCallback progressCallback = null)
        {
            // The ProgressStream supplies a second token, progressCt, which is linked with the
            // caller's ct so either one cancels the upload. The method awaits inside the using
            // blocks so the stream and token source are not disposed before the upload finishes.
            using (var progressStream = new ProgressStream(stream, out var progressCt, progressCallback))
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(progressCt, ct))
            {
                return await _quadaDorUploadApi.UploadPageSetAsync(_applicationName, title, description, new StreamPart(progressStream, fileName), linkedCts.Token);
            }
        }

        public async Task<DownloadablePackageInfo> UploadPackageAsync(Stream stream, string fileName, string title, string description, CancellationToken ct = default, IOperationProgressCallback progressCallback = null)
        {
            // Same wrapping and linked cancellation as UploadPageSetAsync.
            using (var progressStream = new ProgressStream(stream, out var progressCt, progressCallback))
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(progressCt, ct))
            {
                return await _quadaDorUploadApi.UploadPackageAsync(_applicationName, title, description, new StreamPart(progressStream, fileName), linkedCts.Token);
            }
        }

        public async Task<DownloadablePackageInfo> UploadUserBackupAsync(Stream stream, string fileName, string title, CancellationToken ct = default, IOperationProgressCallback progressCallback = null)
        {
            // Same wrapping as the other uploads, but no description is sent.
            using (var progressStream = new ProgressStream(stream, out var progressCt, progressCallback))
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(progressCt, ct))
            {
                return await _quadaDorUploadApi.UploadUserBackupAsync(_applicationName, title, new StreamPart(progressStream, fileName), linkedCts.Token);
            }
        }

        public async Task DownloadPageSetAsync(string pagesetId, Func<Stream> writeStreamProvider, CancellationToken ct = default, IOperationProgressCallback progressCallback = null)
        {
            HttpResponseMessage response;
            try
            {
                // Only failures of the request itself are caught. Errors inside
                // HandleDownloadResponse reach the caller as exceptions.
                response = await _quadaDorApi.DownloadPageSetAsync(_applicationName, pagesetId, ct);
            }
            catch (Exception ex)
            {
                // The error goes to the callback, along with whether the caller's token was
                // cancelled, and is not rethrown. Without a callback the failure is silent and the
                // task completes normally.
                progressCallback?.OnOperationCompleted(ct.IsCancellationRequested, ex);
                return;
            }
            await HttpUtilities.HandleDownloadResponse(response, writeStreamProvider, ct, progressCallback);
        }

        public Task DeletePageSetAsync(string pagesetId, CancellationToken cancellationToken = default)
        {
            return _quadaDorApi.DeletePageSetAsync(_applicationName, pagesetId, cancellationToken);
        }

        public async Task DownloadUserBackupAsync(int userBackupId,
            Func<Stream> writeStreamProvider,
            CancellationToken ct = default,
            bool resumeIfFileExists = true,
            IOperationProgressCallback progressCallback = null)
        {
            HttpResponseMessage response;
            try
            {
                // Same request-failure handling as DownloadPageSetAsync.
                response = await _quadaDorApi.DownloadUserBackupAsync(_applicationName, userBackupId, ct);
            }
            catch (Exception ex)
            {
                progressCallback?.OnOperationCompleted(ct.IsCancellationRequested, ex);
                return;
            }
            await HttpUtilities.HandleDownloadResponse(response, writeStreamProvider, ct, progressCallback);
        }

        public Task<ShareRequestResult> CreateShareRequestsAsync(IEnumerable<string> emails, string pageSetId, ShareActions shareActionType, CancellationToken ct = default)
        {
            // Share targets, page set and action are bundled into one descriptor and sent with the
            // app name.
            var descriptor = new ShareRequestsDescriptor(pageSetId, emails, shareActionType);
            return _quadaDorApi.CreateShareRequestsAsync(_applicationName, descriptor, ct);
        }

        public Task<IReadOnlyList<ShareRequest>> GetShareRequestsAsync(CancellationToken ct = default)
        {
            return _quadaDorApi.GetShareRequestsAsync(_applicationName, ct);
        }

        public Task<DownloadablePackageInfo> AcceptShareRequestAsync(int pageSetShareRequestId, CancellationToken ct = default)
        {
            return _quadaDorApi.AcceptShareRequestAsync(pageSetShareRequestId, ct);
        }

        public Task DeleteShareRequestAsync(int pageSetShareRequestId, CancellationToken ct = default)
        {
            return _quadaDorApi.DeleteShareRequestAsync(pageSetShareRequestId, ct);
        }

        public Task<IReadOnlyList<string>> GetShareContactsAsync(CancellationToken ct = default)
        {
            return _quadaDorApi.GetShareContactsAsync(ct);
        }

        // Sync Permissions
        public Task<IReadOnlyList<QuadaDorUser>> GetSyncPermissionsAsync(string documentId, CancellationToken ct = default)
        {
            return _quadaDorApi.GetSyncPermissionsAsync(documentId, ct);
        }
        public Task<QuadaDorUser> GetSyncPageSetOwnerAsync(string documentId, CancellationToken ct = default)
        {
            return _quadaDorApi.GetSyncPageSetOwnerAsync(documentId, ct);
        }

        public async Task DownloadSyncPageSetAsync(string documentId, Func<Stream> writeStreamProvider,
            CancellationToken ct = default, bool resumeIfFileExists = true, IOperationProgressCallback progressCallback = null)
        {
            HttpResponseMessage response;
            try
            {
                // Unlike the other downloads, this request is keyed only by documentId and does
                // not send the app name.
                response = await _quadaDorApi.DownloadSyncPageSetAsync(documentId, ct);
            }
            catch (Exception ex)
            {
                progressCallback?.OnOperationCompleted(ct.IsCancellationRequested, ex);
                return;
            }
            await HttpUtilities.HandleDownloadResponse(response, writeStreamProvider, ct, progressCallback);
        }

        public Task<QuadaDorWebImageSearchResult> SearchWebImages(string query, int offset, int count, string isoLanguageCode, CancellationToken ct = default)
        {
            return _quadaDorApi.SearchWebImages(query, offset, count, isoLanguageCode, 2, ct);
        }

        public async Task<bool> IsUserDocumentOwnerAsync(string userNameOrEmail, string documentId, CancellationToken ct = default)
        {
            // Fetches the document owner. A failed request propagates as an exception.
            var user = await _quadaDorApi.GetSyncPageSetOwnerAsync(documentId, ct);
            return userNameOrEmail.Equals(user.Email, StringComparison.OrdinalIgnoreCase) ||
                userNameOrEmail.Equals(user.Username, StringComparison.OrdinalIgnoreCase);
        }

        public Task RemoveSyncPermissions(string documentId, string userNameOrEmail, CancellationToken cancellationToken = default)
        {
            return _quadaDorApi.RemoveSyncPermissions(documentId, userNameOrEmail, cancellationToken);
        }

        public Task UploadFeedbackAsync(string emailAddress, string appName, string appVersion, string appType,
            string deviceType, string deviceModel, string operatingSystem, string operatingSystemVersion,
            string operatingSystemLanguage, string snapEditingLanguage, string currentContentIdentifier,
            string pageSetSchemaVersion, string feedbackText,
            FileStream logStream1, FileStream logStream2, FileStream logStream3, CancellationToken ct = default)
        {
            // A null log stream becomes a null part. Otherwise the part is named by the file name
            // without its directory, so "C:\logs\app.log" becomes "app.log".
            var logPart1 = logStream1 == null ? null : new StreamPart(logStream1, Path.GetFileName(logStream1.Name));
            var logPart2 = logStream2 == null ? null : new StreamPart(logStream2, Path.GetFileName(logStream2.Name));
            var logPart3 = logStream3 == null ? null : new StreamPart(logStream3, Path.GetFileName(logStream3.Name));

            return _quadaDorUploadApi.UploadFeedbackAsync(emailAddress, appName, appVersion, appType, deviceType,
                deviceModel, operatingSystem, operatingSystemVersion, operatingSystemLanguage, snapEditingLanguage,
                currentContentIdentifier, pageSetSchemaVersion, feedbackText, logPart1, logPart2, logPart3,
                ct);
        }

        private void OnHttpClientChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Both clients share one Newtonsoft-based serializer setting, so JSON on both uses
            // Json.NET.
            var refitSettings = new RefitSettings(new NewtonsoftJsonContentSerializer());
            _quadaDorApi = RestService.For<IQuadaDorApi>(_httpClientProvider.ActiveClient, refitSettings);
            _quadaDorUploadApi = RestService.For<IQuadaDorUploadApi>(_httpClientProvider.ActiveUploadClient, refitSettings);
        }
    }

    /// <summary>
    /// The JsonObject and JsonConstructor attributes let Json.NET rebuild this exception from JSON,
    /// matching constructor parameters to properties by name.
    /// </summary>
    [JsonObject]
    public class AuthorizationException : Exception
    {
        [JsonConstructor]
        public AuthorizationException(AuthorizationErrorReason reason, string message)
            : base(message)
        {
            Reason = reason;
        }

        public AuthorizationErrorReason Reason { get; }
    }

    [JsonObject]
    public class UnregisteredEmailsException : Exception
    {
        /// <summary>
        /// message defaults to null, in which case Exception supplies its own default message.
        /// </summary>
        [JsonConstructor]
        public UnregisteredEmailsException(IEnumerable<string> invalidEmails, string message = null) : base(message)
        {
            InvalidEmails = invalidEmails;
        }

        public IEnumerable<string> InvalidEmails { get; }
    }

    [JsonObject]
    public class DeviceException : Exception
    {
        /// <summary>
        /// Built by Json.NET through this constructor, like the other exceptions here.
        /// </summary>
        [JsonConstructor]
        public DeviceException(string deviceId, string message) : base(message)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; }
    }
}
