/*
 * Declares two Refit client interfaces for one web service. The first covers account, catalog,
 * store, share and document calls. The second covers multipart uploads of page sets, packages,
 * backups and feedback. Refit generates each implementation from the route, header and body
 * attributes. It fills each {name} in a route from the parameter of that name or from its AliasAs
 * name, and it deserializes the response into the declared return type. The interface-level header
 * adds api-version 1.0 to every request, and each method's optional CancellationToken aborts its
 * HTTP call.
 */
using Refit;
using Snap.Core.Services.Impl;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Common;

[Headers("api-version: 1.0")]
public interface IQuadaDorApi
{
    /// <summary>
    /// The Authorization header here carries only the Bearer scheme. When the client is built with
    /// an AuthorizationHeaderValueGetter, Refit inserts the token from it, and the same applies to
    /// every Bearer-marked method below.
    /// </summary>
    [Get("/api/accounts?usernameOrEmail={usernameOrEmail}")]
    [Headers("Authorization: Bearer")]
    Task<QuadaDorUser> GetUser(string usernameOrEmail, CancellationToken cancellationToken = default);

    /// <summary>
    /// The dictionary is form-encoded into the body as key=value pairs; for example, keys x and y
    /// with values 1 and 2 become x=1&amp;y=2. Account creation and password reset send their
    /// bodies the same way.
    /// </summary>
    [Post("/token")]
    Task<UserLoginInfo> UserLoginAsync([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, object> data, CancellationToken cancellationToken = default);

    [Post("/api/accounts")]
    Task CreateUserAccountAsync([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, object> data, CancellationToken cancellationToken = default);

    [Post("/api/accounts/passwordreset")]
    Task ResetPasswordAsync([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, object> data, CancellationToken cancellationToken = default);

    /// <summary>
    /// Both the product path segment and the devicetype query value are filled from the arguments
    /// and URL-encoded.
    /// </summary>
    [Get("/api/products/{product}/symbolsets?devicetype={deviceType}")]
    Task<IReadOnlyList<DownloadableSymbolSetInfo>> GetSymbolSetsAsync(string product, string deviceType, CancellationToken cancellationToken = default);

    [Get("/api/products/{product}/symbolsetdata")]
    Task<IReadOnlyList<DownloadableSymbolSetDataInfo>> GetSymbolSetDataAsync(string product, CancellationToken cancellationToken = default);

    [Get("/api/products/{product}/devicevoices?devicetype={deviceType}&version={version}&released={released}")]
    Task<IReadOnlyList<DownloadableTtsVoiceInfo>> GetVoicesAsync(string product, string deviceType, string version, bool released, CancellationToken cancellationToken = default);

    [Get("/api/products/{product}/applicationurls?locale={locale}&version={version}&operatingsystem={operatingSystem}")]
    Task<IReadOnlyList<ApplicationUri>> GetApplicationUrisAsync(string product, string locale, string version, string operatingSystem, CancellationToken cancellationToken = default);

    [Get("/api/activities")]
    Task<IReadOnlyList<StudentCenterActivity>> GetStudentCenterActivitiesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Body(true) buffers the serialized body before sending, so the request carries a
    /// Content-Length instead of being streamed; the other Body(true) methods behave the same way.
    /// </summary>
    [Post("/api/applereceipt")]
    Task<string> DecryptAppleReceiptAsync([Body(true)] string receiptData, CancellationToken cancellationToken = default);

    [Post("/api/products/{product}/devices/purchases")]
    Task UpdatePurchasesAsync(string product, [Body(true)] StorePurchases requests, CancellationToken cancellationToken = default);

    [Post("/api/store/products")]
    Task<QuadaDorStoreProductRequestResult> QuadaDorStoreRequestProducts([Body(BodySerializationMethod.Serialized, true)] QuadaDorStoreRequestBody requestBody, CancellationToken cancellationToken = default);

    [Post("/api/store/migrate/snapcorefirst")]
    Task<string> SetProductsPurchasedAndUpdateAttachmentAsync([Body(true)] QuadaDorStoreMigratedProductInfo migratedProductInfo, CancellationToken cancellationToken = default);

    [Get("/api/products/{product}/pagesets")]
    [Headers("Authorization: Bearer")]
    Task<IReadOnlyList<DownloadablePackageInfo>> GetPageSetsAsync(string product, CancellationToken cancellationToken = default);

    [Get("/api/products/{product}/packages")]
    [Headers("Authorization: Bearer")]
    Task<IReadOnlyList<DownloadablePackageInfo>> GetPackagesAsync(string product, CancellationToken cancellationToken = default);

    [Get("/api/products/{product}/backups")]
    [Headers("Authorization: Bearer")]
    Task<IReadOnlyList<DownloadablePackageInfo>> GetUserBackupsAsync(string product, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returning HttpResponseMessage skips both deserialization and Refit's status check. The
    /// caller must inspect the status, read the body and dispose the response, and the other
    /// download methods work the same way.
    /// </summary>
    [Get("/api/products/{product}/pagesets/{pagesetId}")]
    [Headers("Authorization: Bearer")]
    Task<HttpResponseMessage> DownloadPageSetAsync(string product, string pagesetId, CancellationToken cancellationToken = default);

    [Delete("/api/products/{product}/pagesets/{pagesetId}")]
    [Headers("Authorization: Bearer")]
    Task DeletePageSetAsync(string product, string pagesetId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The int id is written into the path as decimal text; for example, 42 gives /backups/42.
    /// </summary>
    [Get("/api/products/{product}/backups/{userBackupId}")]
    [Headers("Authorization: Bearer")]
    Task<HttpResponseMessage> DownloadUserBackupAsync(string product, int userBackupId, CancellationToken cancellationToken = default);

    [Post("/api/products/{product}/sharerequests")]
    [Headers("Authorization: Bearer")]
    Task<ShareRequestResult> CreateShareRequestsAsync(string product, [Body(true)] ShareRequestsDescriptor requests, CancellationToken cancellationToken = default);

    [Get("/api/products/{product}/sharerequests")]
    [Headers("Authorization: Bearer")]
    Task<IReadOnlyList<ShareRequest>> GetShareRequestsAsync(string product, CancellationToken cancellationToken = default);

    /// <summary>
    /// AliasAs ties the differently capitalised C# parameter to the pagesetShareRequestId
    /// placeholder.
    /// </summary>
    [Post("/api/sharerequests/{pagesetShareRequestId}")]
    [Headers("Authorization: Bearer")]
    Task<DownloadablePackageInfo> AcceptShareRequestAsync([AliasAs("pagesetShareRequestId")] int pageSetShareRequestId, CancellationToken cancellationToken = default);

    [Delete("/api/sharerequests/{pagesetShareRequestId}")]
    [Headers("Authorization: Bearer")]
    Task DeleteShareRequestAsync([AliasAs("pagesetShareRequestId")] int pageSetShareRequestId, CancellationToken cancellationToken = default);

    [Get("/api/sharerequests/emailhistory")]
    [Headers("Authorization: Bearer")]
    Task<IReadOnlyList<string>> GetShareContactsAsync(CancellationToken cancellationToken = default);

    [Get("/api/document/{documentid}/permissions")]
    [Headers("Authorization: Bearer")]
    Task<IReadOnlyList<QuadaDorUser>> GetSyncPermissionsAsync([AliasAs("documentid")] string documentId, CancellationToken cancellationToken = default);

    [Get("/api/document/{documentid}/owner")]
    [Headers("Authorization: Bearer")]
    Task<QuadaDorUser> GetSyncPageSetOwnerAsync([AliasAs("documentid")] string documentId, CancellationToken cancellationToken = default);

    [Get("/api/document/{documentid}")]
    [Headers("Authorization: Bearer")]
    Task<HttpResponseMessage> DownloadSyncPageSetAsync([AliasAs("documentid")] string documentId, CancellationToken cancellationToken = default);

    [Delete("/api/document/{documentId}/permissions?usernameOrEmailToRemove={userNameOrEmail}")]
    [Headers("Authorization: Bearer")]
    Task RemoveSyncPermissions([AliasAs("documentid")] string documentId, string userNameOrEmail, CancellationToken cancellationToken = default);

    /// <summary>
    /// Placeholders bind by name, so the parameter order differing from the route order does no
    /// harm. apiVersion, aliased as v, has no placeholder, so it is sent as an extra query value.
    /// For query cat, offset 0, count 20 and en-US, the request becomes
    /// /api/search/image?q=cat&amp;count=20&amp;offset=0&amp;mkt=en-US&amp;v=2.
    /// </summary>
    [Get("/api/search/image?q={query}&count={count}&offset={offset}&mkt={isoLanguageCode}")]
    Task<QuadaDorWebImageSearchResult> SearchWebImages(
        string query,
        int offset,
        int count,
        string isoLanguageCode,
        [AliasAs("v")] int apiVersion = 2,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Sends the same version header as the main API. Each method here posts multipart form data whose
/// parts are separated by the given boundary string.
/// </summary>
[Headers("api-version: 1.0")]
public interface IQuadaDorUploadApi
{
    /// <summary>
    /// Each string argument becomes a form part named after its parameter, and AliasAs places the
    /// stream in a part named bytes. UploadPackageAsync uses the same layout.
    /// </summary>
    [Post("/api/products/{product}/pagesets")]
    [Headers("Authorization: Bearer")]
    [Multipart("----MyGreatBoundary")]
    Task<DownloadablePackageInfo> UploadPageSetAsync(string product, string title, string description, [AliasAs("bytes")] StreamPart streamPart, CancellationToken cancellationToken = default);

    [Post("/api/products/{product}/packages")]
    [Headers("Authorization: Bearer")]
    [Multipart("----MyGreatBoundary")]
    Task<DownloadablePackageInfo> UploadPackageAsync(string product, string title, string description, [AliasAs("bytes")] StreamPart streamPart, CancellationToken cancellationToken = default);

    /// <summary>
    /// With no AliasAs, the stream part takes the parameter name streamPart, and no description
    /// part is sent.
    /// </summary>
    [Post("/api/products/{product}/backups")]
    [Headers("Authorization: Bearer")]
    [Multipart("----MyGreatBoundary")]
    Task<DownloadablePackageInfo> UploadUserBackupAsync(string product, string title, StreamPart streamPart, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sent without an Authorization header. AliasAs gives each text part a PascalCase name, and
    /// the three log streams go as parts named logStream1 to logStream3.
    /// </summary>
    [Post("/api/feedback")]
    [Multipart("----MyGreatBoundary")]
    Task UploadFeedbackAsync(
        [AliasAs("EmailAddress")] string emailAddress,
        [AliasAs("AppName")] string appName,
        [AliasAs("AppVersion")] string appVersion,
        [AliasAs("AppType")] string appType,
        [AliasAs("DeviceType")] string deviceType,
        [AliasAs("DeviceModel")] string deviceModel,
        [AliasAs("OperatingSystem")] string operatingSystem,
        [AliasAs("OperatingSystemVersion")] string operatingSystemVersion,
        [AliasAs("OperatingSystemLanguage")] string operatingSystemLanguage,
        [AliasAs("SnapEditingLanguage")] string snapEditingLanguage,
        [AliasAs("CurrentContentIdentifier")] string currentContentIdentifier,
        [AliasAs("PageSetSchemaVersion")] string pageSetSchemaVersion,
        [AliasAs("FeedbackText")] string feedbackText,
        StreamPart logStream1,
        StreamPart logStream2,
        StreamPart logStream3,
        CancellationToken cancellationToken = default);
}
