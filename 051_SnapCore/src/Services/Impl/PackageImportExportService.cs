/*
 * Moves page sets, page bundles and user backups between local files, QuadaDorApi and a sync
 * server, and imports page packages into an existing page set. Exports first build a file under
 * the app temp directory. They then upload it, copy it to a caller's stream, or share it, and
 * delete it afterwards. Long operations split one progress callback into stages through
 * SegmentedProgressHelper: a stage is started with BeginSegment, optionally given a completion
 * handler that starts the next stage, and closed by TryOperationAndInvokeOperationComplete.
 * PreProcessPackage must run before ImportPages, and the PackagePreProcessingInfo it returns owns
 * the temporary page set and its file.
 */
using SQLite.Net;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.Ioc;
using Snap.Core.IO;
using Snap.Core.Sync.Impl;
using Snap.Core.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;

namespace Snap.Core.Services.Impl
{
   /// <summary>
   /// Holds only readonly dependencies and keeps no state between calls, so each operation creates
   /// its own temp file path and progress helper.
   /// </summary>
   public class PackageImportExportService : IPackageImportExportService
   {
      #region Class Data

      private readonly IAppPaths _appPaths;
      private readonly IFileStore _fileStore;
      private readonly QuadaDorApi _quadaDorApi;
      private readonly Sync.ISyncServer _syncServer;
      private readonly IUserService _userService;

      #endregion

      #region Constructor

      /// <summary>
      /// The optional override replaces the container's QuadaDorApi. The other dependencies always
      /// come from the container.
      /// </summary>
      public PackageImportExportService( QuadaDorApi quadaDorApiOverride = null )
      {
         // Each dependency is resolved once, here, so registrations changed on the provider after
         // construction are not seen by this instance.
         _appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
         _fileStore = CoreIoc.Provider.Resolve<IFileStore>();
         _quadaDorApi = quadaDorApiOverride ?? CoreIoc.Provider.Resolve<QuadaDorApi>();
         _syncServer = CoreIoc.Provider.Resolve<Sync.ISyncServer>();
         _userService = CoreIoc.Provider.Resolve<IUserService>();
      }

      #endregion

      #region IPackageImportExportService Members

      public Task<OperationResult<IReadOnlyList<DownloadablePackageInfo>>> GetDownloadableUserBackupsAsync(
          CancellationToken cancellationToken = default )
      {
         // Wrapped in QuadaDor.TryOperation so the caller receives an OperationResult; the page
         // set and page bundle listing methods below use the same wrapper around their own API
         // call.
         return QuadaDor.TryOperation( () =>
         {
            return _quadaDorApi.GetUserBackupsAsync( cancellationToken );
         } );
      }

      public Task<OperationResult<IReadOnlyList<DownloadablePackageInfo>>> GetDownloadablePageSetsAsync(
         CancellationToken cancellationToken = default )
      {
         return QuadaDor.TryOperation( () =>
         {
            return _quadaDorApi.GetPageSetsAsync( cancellationToken );
         } );
      }

      public Task<OperationResult<IReadOnlyList<DownloadablePackageInfo>>> GetDownloadablePageBundlesAsync(
          CancellationToken cancellationToken = default )
      {
         return QuadaDor.TryOperation( () =>
         {
            return _quadaDorApi.GetPackagesAsync( cancellationToken );
         } );
      }

      public async Task<OperationResult<IReadOnlyList<ShareRequest>>> GetShareRequestsAsync( ImportExportType typeFilter,
          CancellationToken cancellationToken = default )
      {
         // On failure the wrapped result is returned as is, unfiltered, so the caller sees the
         // original error.
         var shareRequests = await QuadaDor.TryOperation( () =>
         {
            return _quadaDorApi.GetShareRequestsAsync( cancellationToken );
         } );

         if ( !shareRequests.Success )
         {
            return shareRequests;
         }

         // Each flag set in typeFilter adds one extension, and a request survives only if its
         // extension is one of them, ignoring case. For example PageSet | User keeps page set and
         // user backup requests and drops page bundle ones. If none of the three flags is set the
         // list stays empty and every request is filtered out.
         var fileExtensionsFilter = new List<string>();

         if ( typeFilter.HasFlag( ImportExportType.PageSet ) )
         {
            fileExtensionsFilter.Add( LocalUserService.PageSetFileExtension );
         }

         if ( typeFilter.HasFlag( ImportExportType.Pages ) )
         {
            fileExtensionsFilter.Add( LocalUserService.PageBundleFileExtension );
         }

         if ( typeFilter.HasFlag( ImportExportType.User ) )
         {
            fileExtensionsFilter.Add( LocalUserService.UserBackupExtension );
         }

         // Besides the extension test, only requests whose Action is none or share_sync are kept;
         // any other action, such as share_copy, is dropped. The error from the successful result
         // is carried over.
         return new OperationResult<IReadOnlyList<ShareRequest>>(
            shareRequests.Value
               .Where( x => fileExtensionsFilter.Contains( x.FileExtension, StringComparer.OrdinalIgnoreCase ) && ( x.Action == ShareActions.none || x.Action == ShareActions.share_sync ) )
               .ToList(),
            shareRequests.Error );
      }

      /// <summary>
      /// The package id is passed to DeletePageSetAsync; no separate delete call is made here for
      /// other package kinds.
      /// </summary>
      public Task<BritezaError> DeletePackageAsync( string packageId, CancellationToken cancellationToken = default )
      {
         return QuadaDor.TryOperation( () =>
         {
            return _quadaDorApi.DeletePageSetAsync( packageId, cancellationToken );
         } );
      }

      /// <summary>
      /// Deletes through the sync server rather than QuadaDorApi, but still uses
      /// QuadaDor.TryOperation to shape the result as a BritezaError.
      /// </summary>
      public Task<BritezaError> DeleteSyncPageSetAsync( string documentId, CancellationToken cancellationToken = default )
      {
         return QuadaDor.TryOperation( () =>
         {
            return _syncServer.DeleteUserDocumentAsync( documentId, cancellationToken );
         } );
      }

      /// <summary>
      /// Declining a share request deletes it on the server.
      /// </summary>
      public Task<BritezaError> DeclineShareRequestAsync( int shareRequestId, CancellationToken cancellationToken = default )
      {
         return QuadaDor.TryOperation( () =>
         {
            return _quadaDorApi.DeleteShareRequestAsync( shareRequestId, cancellationToken );
         } );
      }

      public Task<BritezaError> RemoveSyncPermissions( string documentId, string usernameOrEmail, CancellationToken cancellationToken = default )
      {
         return QuadaDor.TryOperation( () =>
         {
            return _quadaDorApi.RemoveSyncPermissions( documentId, usernameOrEmail, cancellationToken );
         } );
      }

      /// <summary>
      /// No QuadaDor.TryOperation wrapper here: the API call's task is returned directly and the
      /// caller's progress callback is passed straight through.
      /// </summary>
      public Task DownloadPackageAsync( string packageId, Func<Stream> writeStreamProvider, CancellationToken cancellationToken,
          IOperationProgressCallback progressCallback = null )
      {
         return _quadaDorApi.DownloadPageSetAsync( packageId, writeStreamProvider, cancellationToken, progressCallback );
      }

      public async Task DownloadSharedPackageAsync( int shareRequestId, Func<Stream> writeStreamProvider, 
         CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null )
      {
         // The first segment (5) covers accepting the share request and the second (95) the
         // download.
         var progressHelper = new SegmentedProgressHelper( progressCallback, 5, 95 );

         progressHelper.BeginSegment();
         {
            // Acceptance reports completion on the helper, closing the first segment whether it
            // succeeded or not. Every failure or cancellation yields null, and that outcome has
            // already been reported, so returning is enough.
            var pkgInfo = TryAcceptShareRequest( shareRequestId, cancellationToken, progressHelper );
            if ( pkgInfo == null )
            {
               return;
            }

            progressHelper.BeginFinalSegment();

            // The accepted request supplies the package id, which is then downloaded like any
            // owned package, with the helper passed on as the progress callback.
            await DownloadPackageAsync( pkgInfo.Id, writeStreamProvider, cancellationToken, progressHelper );
         }
      }

      public async Task DownloadSyncPageSetAsync( string documentId, Func<Stream> writeStreamProvider, 
                                                  CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null )
      {
         // Downloading to a temp file takes the 95 segment and inflating that file into the
         // caller's stream takes the final 5.
         var progressHelper = new SegmentedProgressHelper( progressCallback, 95, 5 );

         // Server data lands in a temporary file first; the caller's stream only receives the
         // inflated result.
         var tempFile = Path.Combine( _appPaths.TempDir, Guid.NewGuid() + ".tmp" );
         Func<Stream> downloadSyncPageSetWriteStreamProvider = () => _fileStore.OpenWrite( tempFile );

         // Registered through BeginSegment as the handler for the download segment. It runs the
         // inflate inside the final segment and deletes the temp file in the finally action,
         // before that segment's completion is reported.
         void Completion( bool cancelled, Exception error )
         {
            progressHelper.BeginFinalSegment();
            
            TryOperationAndInvokeOperationComplete( () =>
            {
               SyncUtilities.InflateFile( tempFile, writeStreamProvider );
            }, 
             progressHelper,
             () =>
             {
               _fileStore.DeleteFile( tempFile );
             } );
         }

         progressHelper.BeginSegment( Completion );

         // Only downloadSyncPageSetWriteStreamProvider, which targets the temp file, is given to
         // the API; the caller's writeStreamProvider is used later in Completion.
         await _quadaDorApi.DownloadSyncPageSetAsync( documentId, downloadSyncPageSetWriteStreamProvider,
             cancellationToken, false, progressHelper );
      }

      public async Task DownloadSharedSyncPageSetAsync( int shareRequestId, Func<Stream> writeStreamProvider, 
         CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null )
      {
         var progressHelper = new SegmentedProgressHelper( progressCallback, 5, 95 );
         
         progressHelper.BeginSegment();
         {
            // Same accept-then-download sequence as DownloadSharedPackageAsync, except the
            // accepted id is downloaded through DownloadSyncPageSetAsync, which splits the 95
            // segment again with its own helper.
            var pkgInfo = TryAcceptShareRequest( shareRequestId, cancellationToken, progressHelper );
            if ( pkgInfo == null )
            {
               return;
            }

            progressHelper.BeginFinalSegment();

            await DownloadSyncPageSetAsync( pkgInfo.Id, writeStreamProvider, cancellationToken, progressHelper );
         }
      }

      public IPackagePreProcessingInfo PreProcessPackage( string sourceFilePath,
          Func<Stream> readStreamProvider,
          IPageSet destinationPageSet,
          out PageSetUtilities.PageSetVersionValidationResult validationResult )
      {
         // Starts as Invalid so a failed or cancelled copy leaves the out value Invalid.
         var localValidationResult = PageSetUtilities.PageSetVersionValidationResult.Invalid;
         // The temp file carries the page set extension; after a valid check it becomes the
         // backing file of the temporary page set held by the returned info.
         var tempFile = Path.Combine( _appPaths.TempDir, Guid.NewGuid() + LocalUserService.PageSetFileExtension );
         IPackagePreProcessingInfo preProcessingInfo = null;
         var resetEvent = new ManualResetEvent( false );

         // The completion handler does all the work. Only a copy that finished without
         // cancellation or error is version-checked, and only a Valid result leads to
         // GetPreProcessingInfo. It sets resetEvent in every case, which releases the wait below.
         var progressCallback = new ConcreteProgressOperationCallback( 1f, null,
            ( wasCancelled, exception ) =>
            {
               if ( !wasCancelled && exception == null )
               {
                  localValidationResult = PageSetUtilities.CheckPageSetVersion( tempFile, out _ );
                  if ( localValidationResult == PageSetUtilities.PageSetVersionValidationResult.Valid )
                  {
                     preProcessingInfo = GetPreProcessingInfo( sourceFilePath, tempFile, destinationPageSet );
                  }
               }

               resetEvent.Set();
            } );

         _fileStore.CopyStreamToFile( readStreamProvider, tempFile, CancellationToken.None, progressCallback );
         // Blocks the calling thread until the copy's completion handler has run, so the method
         // returns synchronously. The result is null unless the version check passed.
         resetEvent.WaitOne();
         validationResult = localValidationResult;

         return preProcessingInfo;
      }

      public void ImportPages( IPackagePreProcessingInfo preProcessingInfo )
      {
         // Precondition: every conflict is resolved or none existed. Otherwise the state is
         // Conflicted and this throws before the destination is touched.
         if ( preProcessingInfo.State != PackageImportState.ReadyToImport )
         {
            throw new InvalidOperationException( "Package is not prepared for import. Resolve conflicts first" );
         }

         // Working copy of the incoming pages. Conflict handling removes entries from it so the
         // add loop below does not handle those pages again.
         var pagesToImport = preProcessingInfo.Pages.ToList();
         var conflictsUseTheirs = new List<PageInfo>();

         foreach ( var pageConflict in preProcessingInfo.Conflicts )
         {
            // UseMine drops the incoming page so the destination keeps its version. Any other
            // resolution queues MyPage for overwrite and removes MyPage from the add list.
            if ( pageConflict.Resolution == ConflictResolutionOption.UseMine )
            {
               pagesToImport.Remove( pageConflict.TheirPage );
            }
            else
            {
               conflictsUseTheirs.Add( pageConflict.MyPage );
               pagesToImport.Remove( pageConflict.MyPage );
            }
         }

         var tempPageSet = preProcessingInfo.TemporaryPackagePageSet;
         var pageSet = preProcessingInfo.DestinationPageSet;

         foreach ( var pageInfo in conflictsUseTheirs )
         {
            // Both pages are loaded by the same unique id, one from the destination and one from
            // the temporary package page set. The incoming page then replaces the local one.
            var myPage = pageSet.LoadPage( pageInfo.PageUniqueId, false );
            var theirPage = tempPageSet.LoadPage( pageInfo.PageUniqueId, false );
            // A fixup entry may hold null; assigning it clears the page's own language.
            if ( preProcessingInfo.PageLanguageFixupMap.TryGetValue( pageInfo, out var languageCode ) )
            {
               theirPage.Language = languageCode;
            }

            pageSet.OverwritePageFromExternalPageSet( myPage, theirPage );
         }

         foreach ( var pageInfo in pagesToImport )
         {
            // Pages already present in the destination are skipped. Those with equal timestamps
            // were never recorded as conflicts, so they are treated as the same page and not
            // re-added.
            if ( pageSet.LoadPage( pageInfo.PageUniqueId, false ) == null )
            {
               var page = tempPageSet.LoadPage( pageInfo.PageUniqueId, false );
               if ( preProcessingInfo.PageLanguageFixupMap.TryGetValue( pageInfo, out var languageCode ) )
               {
                  page.Language = languageCode;
               }

               pageSet.AddPageFromExternalPageSet( page );
            }
         }
      }

      public void ExportPageSetToQuadaDor( IPageSetDescriptor sourcePageSet, string newFriendlyName, string description, bool includeUsageData,
          IEnumerable<string> shareEmails, CancellationToken cancellationToken, IOperationProgressCallback progressCallback )
      {
         // Materialised once so the emptiness check and the later share request enumerate the same
         // list.
         var shareEmailList = shareEmails as IList<string> ?? shareEmails.ToList();
         // With no recipients this is a plain upload that reports directly to the caller's
         // callback, without the 95/5 split.
         if ( !shareEmailList.Any() )
         {
            TryUploadPageSet( sourcePageSet, newFriendlyName, description, includeUsageData, cancellationToken,
                             progressCallback, out _ );
            return;
         }

         // The upload gets 95 of the progress and the share request the final 5.
         var progressHelper = new SegmentedProgressHelper( progressCallback, 95, 5 );
         DownloadablePackageInfo packageInfo = null;

         // Handler for the upload segment. Recipients the server could not match come back in
         // Failures, and throwing UnregisteredEmailsException turns them into the error reported
         // for the final segment.
         void CreateShareRequest( bool cancelled, Exception error )
         {
            progressHelper.BeginFinalSegment();

            TryOperationAndInvokeOperationComplete( () =>
            {
               var shareRequestResult = _quadaDorApi
                  .CreateShareRequestsAsync( shareEmailList, packageInfo.Id, ShareActions.share_copy, cancellationToken )
                  .Result;

               if ( shareRequestResult.Failures.Any() )
               {
                  throw new UnregisteredEmailsException( shareRequestResult.Failures );
               }
            }, progressHelper );
         }

         progressHelper.BeginSegment( CreateShareRequest );
         // packageInfo is a captured local passed by out. The assignment inside TryUploadPageSet
         // happens before that method reports completion, so CreateShareRequest already sees the
         // uploaded package's id.
         TryUploadPageSet( sourcePageSet, newFriendlyName, description, includeUsageData, cancellationToken,
                           progressHelper, out packageInfo );
      }

      public void ExportPageSetForSyncing( IPageSet sourcePageSet, IEnumerable<string> shareEmails,
                                           CancellationToken cancellationToken, IOperationProgressCallback progressCallback )
      {
         // Four segments: schema check (5), reading the current sync value (5), pushing the
         // document (85) and creating share requests (5).
         var progressHelper = new SegmentedProgressHelper( progressCallback, 5, 5, 85, 5 );
         // The page set's unique id serves both as the sync document id queried below and as the
         // id shared with recipients.
         var pageSetUniqueId = sourcePageSet.UniqueId.ToString();

         progressHelper.BeginSegment();

         //Check to see if client is out of date (using outdated schema).
         if ( !TryOperationAndInvokeOperationComplete( () =>
         {
            // A false answer becomes SyncOutdatedClientException, so the first segment completes
            // with that error and the method stops.
            if ( !_syncServer.CanSyncDocument( sourcePageSet.SchemaVersion, cancellationToken ).Result )
            {
               throw new SyncOutdatedClientException( "The client is using an outdated version of the schema and must update before syncing" );
            }
         }, progressHelper ) )
         {
            return;
         }

         progressHelper.BeginSegment();

         string currentSyncValueString = null;

         // Reads the server's current sync value for this document; a null value leads to pushing
         // it as a new document below.
         if ( !TryOperationAndInvokeOperationComplete( () => 
         {
            currentSyncValueString = _syncServer.GetDocumentCurrentSyncValueAsync( pageSetUniqueId, cancellationToken ).Result;
         }, progressHelper ) )
         {
             return;
         }

         // Handler for the push segment; it shares the page set id with the share_sync action,
         // passing shareEmails as given.
         void CreateShareRequest( bool cancelled, Exception exception )
         {
            progressHelper.BeginFinalSegment();

            TryOperationAndInvokeOperationComplete( () =>
            {
               var shareRequestResult = _quadaDorApi
                  .CreateShareRequestsAsync( shareEmails, pageSetUniqueId, ShareActions.share_sync, cancellationToken )
                  .Result;

               if ( shareRequestResult.Failures.Any() )
               {
                  throw new UnregisteredEmailsException( shareRequestResult.Failures );
               }
            }, progressHelper );
         }

         progressHelper.BeginSegment( CreateShareRequest );

         // Only a document with no sync value on the server is pushed. The push receives the
         // helper so its progress fills the 85 segment, and the address passed comes from the
         // user's MyTbdEmailAddress setting.
         if ( currentSyncValueString == null )
         {
             TryOperationAndInvokeOperationComplete( () =>
             {
                 SnapSyncClient.PushNewDocument( sourcePageSet.User.Settings.MyTbdEmailAddress, sourcePageSet, 
                     sourcePageSet.FilePath, _syncServer, cancellationToken, progressHelper ).Wait( cancellationToken );
             }, progressHelper );
         }
         else
         {
            // When a sync value already exists, the push segment is completed at once with no
            // error, so the share request step still runs.
            progressHelper.OnOperationCompleted( false, null );
         }
      }

      public void ExportPageSetToStream( IPageSetDescriptor sourcePageSet, string newFriendlyName, string description, bool includeUsageData,
          Func<Stream> writeStreamProvider, CancellationToken cancellationToken, IOperationProgressCallback progressCallback )
      {
         // Preparing the temp copy takes the first half of the progress and copying it to the
         // caller's stream the second half.
         var progressHelper = new SegmentedProgressHelper( progressCallback, 50, 50 );
         progressHelper.BeginSegment();

         string tempFilePath = null;
         // On failure the first segment has already been completed with the error, so returning is
         // enough.
         if ( !TryOperationAndInvokeOperationComplete( () =>
         {
            tempFilePath = PreparePageSetForExport( sourcePageSet, newFriendlyName, description, includeUsageData,
                cancellationToken );
         }, progressHelper ) )
         {
            return;
         }

         progressHelper.BeginFinalSegment();
         try
         {
            _fileStore.CopyFileToStream( tempFilePath, writeStreamProvider, cancellationToken, progressHelper );
         }
         finally
         {
            // The temp file is deleted even when copying to the stream throws; completion of the
            // final segment is left to CopyFileToStream.
            _fileStore.TryDeleteFile( tempFilePath );
         }
      }

      public void ExportPagesToQuadaDor( IPageSet sourcePageSet, IEnumerable<Guid> pages, string newFriendlyName, string description,
                                      IEnumerable<string> shareEmails, CancellationToken cancellationToken,
                                      IOperationProgressCallback progressCallback = null )
      {
         var shareEmailList = shareEmails as IList<string> ?? shareEmails.ToList();
         if ( !shareEmailList.Any() )
         {
            TryUploadPages( sourcePageSet, pages, newFriendlyName, description, cancellationToken, progressCallback, out _ );
            return;
         }

         var progressHelper = new SegmentedProgressHelper( progressCallback, 95, 5 );
         DownloadablePackageInfo packageInfo = null;

         void CreateShareRequest( bool cancelled, Exception error )
         {
            progressHelper.BeginFinalSegment();

            TryOperationAndInvokeOperationComplete( () =>
            {
               var shareRequestResult = _quadaDorApi
                  .CreateShareRequestsAsync( shareEmailList, packageInfo.Id, ShareActions.share_copy, cancellationToken )
                  .Result;

               if ( shareRequestResult.Failures.Any() )
               {
                  throw new UnregisteredEmailsException( shareRequestResult.Failures );
               }
            }, progressHelper );
         }

         progressHelper.BeginSegment( CreateShareRequest );
         TryUploadPages( sourcePageSet, pages, newFriendlyName, description, cancellationToken,
                             progressHelper, out packageInfo );
      }

      public void ExportPagesToStream( IPageSet sourcePageSet, IEnumerable<Guid> pages, string newFriendlyName, string description,
          Func<Stream> writeStreamProvider, CancellationToken cancellationToken, IOperationProgressCallback progressCallback = null )
      {
         // Exporting the package takes 80 of the progress and copying the result to the caller's
         // stream 20.
         var progressHelper = new SegmentedProgressHelper( progressCallback, 80, 20 );
         // Written by ExportPackage and read back in WritePackageToStream, which then deletes it.
         var tempFilePath = Path.Combine( _appPaths.TempDir, Guid.NewGuid() + ".tmp" );

         // Runs when the export segment completes and copies the temp file into the caller's
         // stream within the final segment.
         void WritePackageToStream( bool cancelled, Exception error )
         {
            progressHelper.BeginFinalSegment();

            _fileStore.CopyFileToStream( tempFilePath, writeStreamProvider, cancellationToken, progressHelper );
            _fileStore.TryDeleteFile( tempFilePath );
         }

         progressHelper.BeginSegment( WritePackageToStream );

         sourcePageSet.ExportPackage( pages, tempFilePath, newFriendlyName, null, description, cancellationToken, progressHelper );
      }

      public void ExportUserBackupToQuadaDor( IUserDescriptor user, string backupName, CancellationToken cancellationToken,
                                           IOperationProgressCallback progressCallback = null )
      {
         // Backup creation and upload each take half of the progress.
         var progressHelper = new SegmentedProgressHelper( progressCallback, 50, 50 );
         // The backup is written to this temp file first. Its name, a new GUID plus the backup
         // extension, is also the file name given to the upload.
         var tempFilePath = Path.Combine( _appPaths.TempDir, Guid.NewGuid() + LocalUserService.UserBackupExtension );
         Func<Stream> writeStreamProvider = () => _fileStore.OpenWrite( tempFilePath );

         // Handler for the backup segment: opens the temp file, uploads it and waits. The finally
         // action then deletes the file before the final segment's completion is reported.
         void UploadBackup( bool cancelled, Exception error )
         {
            progressHelper.BeginFinalSegment();

            TryOperationAndInvokeOperationComplete( () =>
            {
               using ( var fileStream = _fileStore.OpenRead( tempFilePath ) )
               {
                  _quadaDorApi.UploadUserBackupAsync( fileStream, Path.GetFileName( tempFilePath ), backupName, cancellationToken,
                                                   progressHelper ).Wait();
               }
            }, progressHelper, () => _fileStore.TryDeleteFile( tempFilePath ) );
         }

         progressHelper.BeginSegment( UploadBackup );
         _userService.BackupUser( user, writeStreamProvider, cancellationToken, progressHelper );
      }

      #endregion

      #region Methods

      /// <summary>
      /// Returns the accepted package's info, or null when acceptance threw. In both cases
      /// OnOperationCompleted has been called on progressCallback, which ends the caller's current
      /// segment.
      /// </summary>
      private DownloadablePackageInfo TryAcceptShareRequest( int shareRequestId, CancellationToken cancellationToken,
                                                             IOperationProgressCallback progressCallback )

      {
         DownloadablePackageInfo packageInfo = null;

         TryOperationAndInvokeOperationComplete( () =>
         {
            packageInfo = _quadaDorApi.AcceptShareRequestAsync( shareRequestId, cancellationToken ).Result;
         }, progressCallback );

         return packageInfo;
      }

      /// <summary>
      /// Uploads a prepared temp copy of the page set, splitting the callback 5 for preparation and
      /// 95 for upload. packageInfo stays null unless the upload call returns.
      /// </summary>
      private void TryUploadPageSet( IPageSetDescriptor sourcePageSet, string newFriendlyName, string description,
                                     bool includeUsageData, CancellationToken cancellationToken,
                                     IOperationProgressCallback progressCallback, out DownloadablePackageInfo packageInfo )
      {
         packageInfo = null;
         var progressHelper = new SegmentedProgressHelper( progressCallback, 5, 95 );

         progressHelper.BeginSegment();
         string tempFilePath = null;
         if ( !TryOperationAndInvokeOperationComplete( () =>
         {
            tempFilePath = PreparePageSetForExport( sourcePageSet, newFriendlyName, description, includeUsageData, cancellationToken );
         }, progressHelper ) )
         {
            return;
         }

         progressHelper.BeginFinalSegment();
         // A TaskCanceledException is not stored as an error; cancellation is instead read from
         // the token when completion is reported below.
         Exception error = null;
         try
         {
            using ( var fileStream = _fileStore.OpenRead( tempFilePath ) )
            {
               packageInfo = _quadaDorApi.UploadPageSetAsync( fileStream, Path.GetFileName( tempFilePath ), newFriendlyName, description,
                   cancellationToken, progressHelper ).Result;
            }
         }
         catch ( TaskCanceledException )
         {
         }
         catch ( Exception exception )
         {
            error = exception;
         }
         finally
         {
            // The temp file is always removed and the final segment always completed, with
            // cancelled taken from the token rather than the exception type.
            _fileStore.TryDeleteFile( tempFilePath );
            progressHelper.OnOperationCompleted( cancellationToken.IsCancellationRequested, error );
         }
      }

      /// <summary>
      /// Same shape as TryUploadPageSet, but the package is built by ExportPackage, which reports
      /// through its progress callback. The method therefore waits for that completion before
      /// uploading.
      /// </summary>
      private void TryUploadPages( IPageSet sourcePageSet, IEnumerable<Guid> pages, string newFriendlyName, string description,
                                     CancellationToken cancellationToken, IOperationProgressCallback progressCallback,
                                     out DownloadablePackageInfo packageInfo )
      {
         packageInfo = null;
         var progressHelper = new SegmentedProgressHelper( progressCallback, 50, 50 );
         // The temp name comes from the sanitised friendly name, not a GUID, so the uploaded file
         // name follows the package's friendly name.
         var tempFilePath = Path.Combine( _appPaths.TempDir,
                                          StringExtensions.MakeValidFileName( newFriendlyName ) + LocalUserService.PageBundleFileExtension );

         var bailOut = false;
         var resetEvent = new ManualResetEvent( false );

         // Handler for the export segment. On cancel or error it reports straight to the caller's
         // callback, bypassing the helper, and flags the method to stop. It releases the wait in
         // every case.
         void ExportComplete( bool cancelled, Exception error )
         {
            if ( cancelled || error != null )
            {
               bailOut = true;
               progressCallback?.OnOperationCompleted( cancelled, error );
            }

            resetEvent.Set();
         }

         progressHelper.BeginSegment( ExportComplete );
         sourcePageSet.ExportPackage( pages, tempFilePath, newFriendlyName, null, description, cancellationToken, progressHelper );
         // Blocks until ExportComplete has run.
         resetEvent.WaitOne();

         if ( bailOut )
         {
            return;
         }

         progressHelper.BeginFinalSegment();
         Exception ex = null;
         try
         {
            using ( var fileStream = _fileStore.OpenRead( tempFilePath ) )
            {
               packageInfo = _quadaDorApi.UploadPackageAsync( fileStream, Path.GetFileName( tempFilePath ), newFriendlyName,
                   description, cancellationToken, progressHelper ).Result;
            }
         }
         catch ( TaskCanceledException )
         {
         }
         catch ( Exception exception )
         {
            ex = exception;
         }
         finally
         {
            _fileStore.TryDeleteFile( tempFilePath );
            progressHelper.OnOperationCompleted( cancellationToken.IsCancellationRequested, ex );
         }
      }

      /// <summary>
      /// Returns the path of a temp copy of the page set, re-initialised with a new GUID, the new
      /// name and description, and the current user. The callers delete the file after use.
      /// </summary>
      private string PreparePageSetForExport( IPageSetDescriptor sourcePageSet, string newFriendlyName, string description,
                                              bool includeUsageData, CancellationToken cancellationToken )
      {
         var tempFilePath = Path.Combine( _appPaths.TempDir,
                                          StringExtensions.MakeValidFileName( newFriendlyName ) + LocalUserService.PageSetFileExtension );
         // A failed copy becomes FileNotFoundException, so callers report it through their usual
         // error path.
         if ( !_fileStore.TryCopy( sourcePageSet.FilePath, tempFilePath, false ) )
         {
            throw new FileNotFoundException( "Failed to copy the page set file. Double check the file path." );
         }

         try
         {
            cancellationToken.ThrowIfCancellationRequested();

            var uniqueId = Guid.NewGuid();
            var copyInfo = new LocalPageSetDescriptor.PageSetCopyInfo( uniqueId, newFriendlyName, description, null, null );

            LocalPageSetDescriptor.InitializePageSetCopy( tempFilePath, _userService.CurrentUser, copyInfo );

            // Usage data is stripped from the temp copy only; the source file is not opened here.
            if ( !includeUsageData )
            {
               using ( var pageSet = new PageSet( tempFilePath ) )
               {
                  pageSet.RemoveAllButtonUsages();
               }
            }

            cancellationToken.ThrowIfCancellationRequested();
         }
         catch
         {
            // Any failure after the copy, cancellation included, removes the temp file before
            // rethrowing.
            _fileStore.TryDeleteFile( tempFilePath );
            throw;
         }

         return tempFilePath;
      }

      /// <summary>
      /// Builds the import plan. It opens the temp file as a page set, lists its pages except the
      /// dashboard, and records conflicts and language fixups against the destination.
      /// </summary>
      private IPackagePreProcessingInfo GetPreProcessingInfo( string originalSourceFilePath, string pageSetFile,
                                                              IPageSet destinationPageSet )
      {
         // Destination language codes as ordered by GetPrioritizedPageSetLanguageCodes, given the
         // destination's own language. They are used to pick a matching variant for each incoming
         // page.
         var prioritizedLanguages = destinationPageSet.Execute( ( SQLiteConnection db ) =>
         {
            return PageSetUtilities.GetPrioritizedPageSetLanguageCodes( db, destinationPageSet.Language );
         } );

         // Not disposed here: the page set is handed to PackagePreProcessingInfo, whose Dispose
         // closes it and deletes the temp file.
         var tempPageSet = new PageSet( pageSetFile );
         var currentPageSetPages = PageSetQueries.GetPageInfo( destinationPageSet, sort: PageSort.All );
         // The incoming dashboard is excluded, so it is neither compared for conflicts nor added
         // to the destination.
         var pagesToImport = PageSetQueries.GetPageInfo( tempPageSet, sort: PageSort.All )
                                           .Where( page => page.PageUniqueId != tempPageSet.DashboardUniqueId )
                                           .ToList();

         var preProcessingInfo = new PackagePreProcessingInfo( originalSourceFilePath,
                                                                pagesToImport, tempPageSet, destinationPageSet, pageSetFile );
         foreach ( var pageInfo in pagesToImport )
         {
            foreach ( var localPageInfo in currentPageSetPages )
            {
               // A conflict needs matching ids and differing timestamps. Matching ids with equal
               // timestamps are left for ImportPages to skip. The inner loop stops at the first
               // match.
               if ( pageInfo.PageUniqueId == localPageInfo.PageUniqueId && !Equals( pageInfo.Timestamp, localPageInfo.Timestamp ) )
               {
                  preProcessingInfo.AddConflict( new PageConflict( localPageInfo, pageInfo ) );
                  break;
               }
            }

            // Runs for every incoming page, conflicting or not.
            FixupPageLanguageIfNecessary( pageInfo, tempPageSet.Language, destinationPageSet.Language,
                prioritizedLanguages, preProcessingInfo );
         }

         return preProcessingInfo;
      }

      private static void FixupPageLanguageIfNecessary( PageInfo pageInfo, string importedPageSetLanguage, string destinationPageSetLanguage,
                                                       IReadOnlyList<string> prioritizedLanguages,
                                                       PackagePreProcessingInfo preProcessingInfo )
      {
         // A page without its own language takes the imported page set's language for the checks
         // below.
         var pageLanguage = !string.IsNullOrEmpty( pageInfo.Language ) ? pageInfo.Language : importedPageSetLanguage;
         if ( string.Equals( pageLanguage, NeutralLanguageModel.NeutralLanguageModelName,
                         StringComparison.CurrentCultureIgnoreCase ) )
         {
            return;
         }

         // Languages with no resolvable culture are left unchanged.
         var cultureInfo = LanguageUtilities.TryGetCultureInfo(
             LanguageUtilities.ConformToDotNet( pageLanguage ) );

         if ( cultureInfo == null )
         {
            return;
         }

         var twoLetterLanguageCode = cultureInfo.TwoLetterISOLanguageName;
         // Picks the first destination language sharing the two-letter code; for example a page in
         // en-GB with prioritised list [en-US, fr-FR] gets en-US.
         var appropriatePageLanguage = prioritizedLanguages.FirstOrDefault( x => x.StartsWith( twoLetterLanguageCode,
                                                                                               StringComparison.OrdinalIgnoreCase ) );

         // Exact match case. Example: imported set fr-FR, page language empty, destination en-US,
         // fr-FR in the list; the page inherited fr-FR and the destination differs, so fr-FR is
         // recorded on the page explicitly.
         if ( string.Equals( pageLanguage, appropriatePageLanguage, StringComparison.OrdinalIgnoreCase ) )
         {
            // Ensure the page info has the appropriate "language" tag.
            if ( string.IsNullOrEmpty( pageInfo.Language ) && !string.Equals( destinationPageSetLanguage, pageLanguage, StringComparison.OrdinalIgnoreCase ) )
            {
               preProcessingInfo.AddPageLanguageFixup( pageInfo, importedPageSetLanguage );
            }
         }
         else if ( !string.IsNullOrEmpty( appropriatePageLanguage ) )
         {
            // The variant is the destination's own language. A page with an explicit language gets
            // a null fixup, clearing it on import; a page without one needs no entry.
            if ( string.Equals( appropriatePageLanguage, destinationPageSetLanguage, StringComparison.OrdinalIgnoreCase ) )
            {
               if ( !string.IsNullOrEmpty( pageInfo.Language ) )
               {
                  preProcessingInfo.AddPageLanguageFixup( pageInfo, null );
               }
            }
            else
            {
               // There is an appropriate language we can use that is not the language of the page set we're importing, or the language of the destination page set.
               preProcessingInfo.AddPageLanguageFixup( pageInfo, appropriatePageLanguage );
            }
         }
         else if ( string.IsNullOrEmpty( pageInfo.Language ) )
         {
            // No variant of the language exists in the destination, so a page that inherited its
            // language gets the imported set's language recorded explicitly.
            preProcessingInfo.AddPageLanguageFixup( pageInfo, importedPageSetLanguage );
         }
      }

      /// <summary>
      /// Runs operation and reports the outcome on progressCallback in every case, success
      /// included, so each call closes one segment. TaskCanceledException marks cancellation and
      /// any other exception becomes the error; neither is rethrown. finallyAction runs before
      /// completion is reported. Returns true only when operation finished without throwing.
      /// </summary>
      private static bool TryOperationAndInvokeOperationComplete( Action operation, IOperationProgressCallback progressCallback,
                                                                    Action finallyAction = null )
      {
         var cancelled = false;
         Exception error = null;
         try
         {
            operation();
            return true;
         }
         catch ( TaskCanceledException )
         {
            cancelled = true;
         }
         catch ( Exception ex )
         {
            error = ex;
         }
         finally
         {
            finallyAction?.Invoke();
            progressCallback.OnOperationCompleted( cancelled, error );
         }

         return false;
      }

      /// <summary>
      /// Result of PreProcessPackage. State starts ReadyToImport and becomes Conflicted once an
      /// unresolved conflict is added. Disposing closes the temporary page set and deletes its
      /// file.
      /// </summary>
      private class PackagePreProcessingInfo : IPackagePreProcessingInfo, IDisposable
      {
         private readonly string _tempPageSetFilePath;
         private readonly List<IPageConflict> _conflicts = new List<IPageConflict>();
         /// <summary>
         /// Maps a page to the language assigned on import, where a null value clears the page's
         /// language. A second entry for the same page overwrites the first.
         /// </summary>
         private readonly Dictionary<PageInfo, string> _pageToLanguageFixupMap = new Dictionary<PageInfo, string>();

         public PackagePreProcessingInfo( string sourceFilePath, List<PageInfo> pages, IPageSet tempPageSet, IPageSet destinationPageSet,
             string tempPageSetFilePath )
         {
            SourceFilePath = sourceFilePath;
            State = PackageImportState.ReadyToImport;
            Pages = pages;
            TemporaryPackagePageSet = tempPageSet;
            DestinationPageSet = destinationPageSet;

            _tempPageSetFilePath = tempPageSetFilePath;
         }

         public string SourceFilePath { get; }

         public PackageImportState State { get; private set; }

         public IPageSet DestinationPageSet { get; }

         public IPageSet TemporaryPackagePageSet { get; private set; }

         public IReadOnlyList<PageInfo> Pages { get; }

         public IReadOnlyList<IPageConflict> Conflicts => _conflicts;

         public IReadOnlyDictionary<PageInfo, string> PageLanguageFixupMap => _pageToLanguageFixupMap;

         public void ResolveConflictUsingMine( IPageConflict conflict )
         {
            ( (PageConflict)conflict ).ResolveUsingMine();
            // Only a Conflicted state is re-evaluated; it returns to ReadyToImport once every
            // conflict is resolved. The cast above requires a PageConflict created by this
            // service.
            if ( State == PackageImportState.Conflicted )
            {
               //If we resolve all conflicts, we are ready to import again.
               if ( _conflicts.All( c => c.IsResolved ) )
               {
                  State = PackageImportState.ReadyToImport;
               }
            }
         }

         public void ResolveConflictUsingTheirs( IPageConflict conflict )
         {
            ( (PageConflict)conflict ).ResolveUsingTheirs();
            if ( State == PackageImportState.Conflicted )
            {
               //If we resolve all conflicts, we are ready to import again.
               if ( _conflicts.All( c => c.IsResolved ) )
               {
                  State = PackageImportState.ReadyToImport;
               }
            }
         }

         public void ResolveAllConflictsUsingMine()
         {
            // Resolves every conflict, then sets ReadyToImport regardless of the previous state;
            // the Theirs variant below does the same.
            foreach ( var conflict in _conflicts )
            {
                  ( (PageConflict)conflict ).ResolveUsingMine();
            }

            State = PackageImportState.ReadyToImport;
         }

         public void ResolveAllConflictsUsingTheirs()
         {
            foreach ( var conflict in _conflicts )
            {
                  ( (PageConflict)conflict ).ResolveUsingTheirs();
            }

            State = PackageImportState.ReadyToImport;
         }

         #region IDisposable Members

         public void Dispose()
         {
            // The page set reference is nulled, so a repeated Dispose does not dispose it again.
            // The file is deleted only if an IFileStore can be resolved.
            TemporaryPackagePageSet?.Dispose();
            TemporaryPackagePageSet = null;

            if ( CoreIoc.Provider.TryResolve( out IFileStore fileStore ) )
            {
               fileStore.TryDeleteFile( _tempPageSetFilePath );
            }
         }

         #endregion

         /// <summary>
         /// Only an unresolved conflict moves the state to Conflicted; this method never moves it
         /// back.
         /// </summary>
         public void AddConflict( IPageConflict conflict )
         {
            _conflicts.Add( conflict );
            if ( !conflict.IsResolved )
            {
               State = PackageImportState.Conflicted;
            }
         }

         public void AddPageLanguageFixup( PageInfo page, string newLanguageCode )
         {
            _pageToLanguageFixupMap[page] = newLanguageCode;
         }
      }

      /// <summary>
      /// Pairs the destination page and the incoming page sharing an id but differing in timestamp.
      /// It starts Unresolved, and each resolve method sets both Resolution and IsResolved.
      /// </summary>
      private class PageConflict : IPageConflict, INotifyPropertyChanged
      {
         public PageConflict( PageInfo myPage, PageInfo theirPage )
         {
            MyPage = myPage;
            TheirPage = theirPage;
            Resolution = ConflictResolutionOption.Unresolved;
         }

         public PageInfo MyPage { get; }

         public PageInfo TheirPage { get; }

         public bool IsResolved { get; private set; }

         public ConflictResolutionOption Resolution { get; private set; }

         public void ResolveUsingMine()
         {
            Resolution = ConflictResolutionOption.UseMine;
            IsResolved = true;
         }

         public void ResolveUsingTheirs()
         {
            Resolution = ConflictResolutionOption.UseTheirs;
            IsResolved = true;
         }

         #region INotifyPropertyChanged Members

         /// <summary>
         /// The field target applies NonSerialized to the event's backing delegate, keeping
         /// subscribers out of serialized data.
         /// </summary>
         [field: NonSerialized]
         public event PropertyChangedEventHandler PropertyChanged;

         #endregion
      }

      #endregion
   }
}
