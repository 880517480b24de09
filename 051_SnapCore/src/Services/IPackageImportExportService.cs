/*
 * Declares the package transfer surface in two groups: QuadaDor calls that list, delete, decline
 * and download packages, page sets and share requests, and data-portability calls that pre-process
 * and import a package and export page sets, pages or a user backup. Listing calls wrap their
 * results in OperationResult, while delete-style calls return a BritezaError. Every download and
 * stream export takes a Func<Stream>, so the implementation obtains the target stream from the
 * caller's provider rather than receiving an open one. PreProcessPackage produces the
 * IPackagePreProcessingInfo that ImportPages consumes, so pre-processing must run before import.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using static Snap.Core.EntityModel.PageSetUtilities;

namespace Snap.Core.Services
{
    public interface IPackageImportExportService
    {
        //
        // QuadaDor commands
        //
        Task<OperationResult<IReadOnlyList<DownloadablePackageInfo>>> GetDownloadableUserBackupsAsync(CancellationToken cancellationToken = default);
        Task<OperationResult<IReadOnlyList<DownloadablePackageInfo>>> GetDownloadablePageSetsAsync(CancellationToken cancellationToken = default);
        Task<OperationResult<IReadOnlyList<DownloadablePackageInfo>>> GetDownloadablePageBundlesAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Share requests are filtered by ImportExportType; the other listing calls take no filter.
        /// </summary>
        Task<OperationResult<IReadOnlyList<ShareRequest>>> GetShareRequestsAsync(ImportExportType typeFilter, CancellationToken cancellationToken = default);

        /// <summary>
        /// These four calls return a BritezaError with no payload, unlike the listing calls above.
        /// </summary>
        Task<BritezaError> DeletePackageAsync(string packageId, CancellationToken cancellationToken = default);
        Task<BritezaError> DeleteSyncPageSetAsync(string documentId, CancellationToken cancellationToken = default);
        Task<BritezaError> DeclineShareRequestAsync(int shareRequestId, CancellationToken cancellationToken = default);
        Task<BritezaError> RemoveSyncPermissions(string documentId, string usernameOrEmail, CancellationToken cancellationToken = default);

        /// <summary>
        /// The four downloads differ by key: a string package or document id for own content, an
        /// int share request id for shared content; the cancellation token is required here and
        /// progress reporting is optional.
        /// </summary>
        Task DownloadPackageAsync(string packageId, Func<Stream> writeStreamProvider, CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null);
        Task DownloadSharedPackageAsync(int shareRequestId, Func<Stream> writeStreamProvider, CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null);
        Task DownloadSyncPageSetAsync(string documentId, Func<Stream> writeStreamProvider, CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null);
        Task DownloadSharedSyncPageSetAsync(int shareRequestId, Func<Stream> writeStreamProvider, CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null);

        //
        // Data portability commands
        //
        IPackagePreProcessingInfo PreProcessPackage(string sourceFilePath, Func<Stream> readStreamProvider, IPageSet destinationPageSet, out PageSetVersionValidationResult validationResult);
        void ImportPages(IPackagePreProcessingInfo preProcessingInfo);

        /// <summary>
        /// Exports return void; the only declared completion signal is the optional progress
        /// callback's OnOperationCompleted.
        /// </summary>
        void ExportPageSetToQuadaDor(IPageSetDescriptor sourcePageSet, string newFriendlyName, string description, bool includeUsageData, IEnumerable<string> shareEmails, CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null);
        /// <summary>
        /// Sync export takes a loaded IPageSet, while the QuadaDor and stream page-set exports take
        /// a descriptor.
        /// </summary>
        void ExportPageSetForSyncing(IPageSet sourcePageSet, IEnumerable<string> shareEmails, CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null);
        void ExportPageSetToStream(IPageSetDescriptor sourcePageSet, string newFriendlyName, string description, bool includeUsageData, Func<Stream> writeStreamProvider, CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null);
        /// <summary>
        /// Page exports pick pages of the set by Guid.
        /// </summary>
        void ExportPagesToQuadaDor(IPageSet sourcePageSet, IEnumerable<Guid> pages, string newFriendlyName, string description, IEnumerable<string> shareEmails, CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null);
        void ExportPagesToStream(IPageSet sourcePageSet, IEnumerable<Guid> pages, string newFriendlyName, string description, Func<Stream> writeStreamProvider, CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null);
        void ExportUserBackupToQuadaDor(IUserDescriptor user, string backupName, CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null);
    }
}
