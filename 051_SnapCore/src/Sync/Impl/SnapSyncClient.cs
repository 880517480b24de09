/*
 * Drives the client side of document sync against an ISyncServer. It compares the server's current
 * sync value with the page set's own, fetches and inflates the server's item tokens, and passes
 * them with the local and dirty tokens to ClientCentricSyncModel to decide what goes up and what
 * comes down. Changes travel as compressed change-set files under a random name in the app temp
 * directory, deleted in finally blocks. After an upload or apply succeeds, SyncData.Clear is
 * executed against the page set. TrySyncOperation wraps any of these calls and turns exceptions
 * into BritezaError codes through FactoryError and then QuadaDor.FactoryError.
 */
using Microsoft.Extensions.Logging;
using Nito.Disposables.Internals;
using Snap.Core.DataModel;
using Snap.Core.Sync.Impl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.IO;
using Snap.Core.Services;

namespace Snap.Core.Sync.Impl
{
	public static class SnapSyncClient
	{
		/// <summary>
		/// Resolved on first read through _logger, so ILoggerFactory must be registered in CoreIoc
		/// before any TrySyncOperation logs an error.
		/// </summary>
		private static ILogger Logger => _logger.Value;

		/// <summary>
		/// Classifies how a page set relates to a given server sync value without moving any
		/// document content. Equal sync values return UpToDate at once, skipping the schema check
		/// and the token download. Otherwise the server must accept the page set's schema version,
		/// or SyncOutdatedClientException is thrown. With updateStatus false the token lists are
		/// still computed, but status stays Unknown.
		/// </summary>
		public static async Task<SyncChangeSetInfo> GetChangeSetInfo(string syncValue, PageSet pageSet, ISyncServer syncServer, CancellationToken cancellationToken = default, bool updateStatus = true)
		{
			// This just helps shortcircuit the SyncValue comparison to determine a local update is required.
			var pageSetUniqueId = pageSet.UniqueId.ToString();
			// An unparseable value becomes SyncMiscException with SyncValueParse, which
			// FactoryMiscError maps to SyncError_MiscBadSyncValue.
			if (!SyncValue.TryParse(syncValue, out var currentSyncValue)) throw new SyncMiscException(SyncMiscExceptionReason.SyncValueParse);

			if (currentSyncValue.Equals(pageSet.SyncValue))
				return new SyncChangeSetInfo(SyncChangeStatus.UpToDate, default);
			if (!await syncServer.CanSyncDocument(pageSet.SchemaVersion, cancellationToken))
				throw new SyncOutdatedClientException($"The client is using an outdated version of the schema and must update before syncing");
			var serverTokensCompressed = await syncServer.GetDocumentCurrentTokensAsync(pageSetUniqueId, syncValue, cancellationToken);
			cancellationToken.ThrowIfCancellationRequested();
			// The server sends the tokens compressed, so they must be inflated before they can be
			// deserialized.
			var serverTokens = SyncableItemTokenSerialization.DeserializeTokens(SyncableItemTokenSerialization.Inflate(serverTokensCompressed));

			var tokens = pageSet.GetSyncableItemTokens();
			var dirtyTokens = pageSet.GetDirtySyncableItemTokens().ToList();

			ClientCentricSyncModel.ComputeChangeSetTokens(tokens, dirtyTokens, serverTokens, out var serverChangeSetTokens, out var clientChangeSetTokens);
			cancellationToken.ThrowIfCancellationRequested();
			var status = SyncChangeStatus.Unknown;
			if (updateStatus)
			{
				// Status is built as flags. Remote-only changes give RemoteChanges. Local-only
				// changes OR LocalChanges into Unknown. Changes on both sides give RemoteChanges |
				// LocalChanges.
				if (serverChangeSetTokens.Count == 0 && clientChangeSetTokens.Count == 0)
					status = SyncChangeStatus.UpToDate;
				else
				{
					if (serverChangeSetTokens.Count > 0)
						status = SyncChangeStatus.RemoteChanges;
					if (clientChangeSetTokens.Count > 0)
						status |= SyncChangeStatus.LocalChanges;
				}
			}
			return new SyncChangeSetInfo(status, currentSyncValue, clientChangeSetTokens, serverChangeSetTokens, null);
		}

		/// <summary>
		/// Looks up the server's current sync value first. A null value is returned as null rather
		/// than a SyncChangeSetInfo, and SynchronizeExample treats that same null as a document not
		/// yet in the repository, so callers must check for null.
		/// </summary>
		public static async
		Task<SyncChangeSetInfo>
		GetChangeSetInfo(PageSet pageSet, ISyncServer syncServer,
						CancellationToken cancellationToken = default, bool updateStatus = true)
		{
			var pageSetUniqueId = pageSet.UniqueId.ToString();
			var syncValue = await syncServer.GetDocumentCurrentSyncValueAsync(pageSetUniqueId, cancellationToken);
			if (syncValue == null) return null;

			return await GetChangeSetInfo(syncValue, pageSet, syncServer, cancellationToken, updateStatus);

		}

		/// <summary>
		/// Uploads a whole page set as a new user document. The compressed copy goes to a random
		/// temp file, and the server call gets a factory that opens that file, so the server side
		/// creates the stream. The work runs on a thread-pool task inside ExecuteClosed, and the
		/// temp file is deleted in finally whether the upload succeeds or fails.
		/// </summary>
		public static async Task PushNewDocument(string userId, IPageSet pageSet, string pageSetPath, ISyncServer syncServer, CancellationToken cancellationToken = default, IOperationProgressCallback progressCallback = null)
		{
			var compressedPageSetPath = Path.Combine(CoreIoc.Provider.Resolve<IAppPaths>().TempDir, Path.GetRandomFileName());
			try
			{
				await Task.Run(() =>
					pageSet.ExecuteClosed(async () =>
					{
						SyncUtilities.DeflateFile(pageSetPath, compressedPageSetPath, true);
						await
							syncServer.AddUserDocumentAsync(userId, SyncableItemType.SnapPageSet.ToString(),
								() => new FileStream(compressedPageSetPath, FileMode.Open),
								cancellationToken).ConfigureAwait(false);
					}), cancellationToken);
				// If cancellation is seen after the upload, SyncData.Clear is skipped and the
				// local sync data is left as it was.
				cancellationToken.ThrowIfCancellationRequested();
				pageSet.Execute(SyncData.Clear);
			}
			finally
			{
				CoreIoc.Provider.Resolve<IFileStore>().DeleteFile(compressedPageSetPath);
			}
		}

		/// <summary>
		/// Never throws for a failing operation. Errors map in order: sync-specific, then QuadaDor,
		/// then SyncError_Unknown. On failure the result is default(T). Cancellation is mapped but
		/// not logged.
		/// </summary>
		public static async Task<OperationResult<T>>TrySyncOperation<T>(Func<Task<T>> operation)
		{
			T result = default;
			BritezaError error = null;
			try
			{
				result = await operation();
			}
			catch (TaskCanceledException ex)
			{
				error = FactoryError(ex) ?? QuadaDor.FactoryError(ex) ?? new BritezaError("SyncError_Unknown", ex);
			}
			catch (Exception ex)
			{
				error = FactoryError(ex) ?? QuadaDor.FactoryError(ex) ?? new BritezaError("SyncError_Unknown", ex);
				Logger.LogError(ex, "Exception thrown during TrySyncOperation.");
			}
			// The error is null when the operation completed. Otherwise it is the first non-null
			// mapping.
			return new OperationResult<T>(result, error);
		}
		/// <summary>
		/// Uses the same mapping as the generic overload, for operations with no result. It returns
		/// null on success and the mapped error otherwise.
		/// </summary>
		public static async Task<BritezaError> TrySyncOperation(Func<Task> operation)
		{
			BritezaError error = null;
			try
			{
				await operation();
			}
			catch (TaskCanceledException ex)
			{
				error = FactoryError(ex) ?? QuadaDor.FactoryError(ex) ?? new BritezaError("SyncError_Unknown", ex);
			}
			catch (Exception ex)
			{
				error = FactoryError(ex) ?? QuadaDor.FactoryError(ex) ?? new BritezaError("SyncError_Unknown", ex);
				Logger.LogError(ex, "Exception thrown during TrySyncOperation.");
			}
			return error;
		}

		/// <summary>
		/// InternalFactoryError yields null for any exception that is not one of the five sync
		/// exception types. That null is what lets TrySyncOperation fall through to
		/// QuadaDor.FactoryError.
		/// </summary>
		public static BritezaError FactoryError(Exception e)
		{
			return BritezaError.FactoryError(InternalFactoryError, e);
		}

		private static BritezaError InternalFactoryError(Exception e)
		{
			BritezaError error = null;
			// The exception first goes through QuadaDor translation. A QuadaDor exception that
			// translates into a sync exception type is then classified by the checks below.
			e = QuadaDor.MaybeTranslateQuadaDorException(e);
			// The type tests run in this order. An exception matching none of them leaves error
			// null.
			if (e is SyncDocumentException ex1)
				error = FactoryDocumentError(ex1);
			else if (e is SyncChangesetException ex2)
				error = FactoryChangeSetError(ex2);
			else if (e is SyncConcurrencyException ex3)
				error = FactoryConcurrencyError(ex3);
			else if (e is SyncOutdatedClientException ex4)
				error = FactoryOutdatedClientError(ex4);
			else if (e is SyncMiscException ex5)
				error = FactoryMiscError(ex5);
			return error;
		}

		static BritezaError FactoryConcurrencyError(SyncConcurrencyException ex)
		{
			return new BritezaError("SyncError_Concurrency", ex);
		}

		static BritezaError FactoryOutdatedClientError(SyncOutdatedClientException ex)
		{
			return new BritezaError("SyncError_ClientVersion", ex);
		}

		static BritezaError FactoryDocumentError(SyncDocumentException ex)
		{
			// Any reason other than the three listed falls to the generic document code.
			switch (ex.Reason)
			{
				case SyncDocumentExceptionReason.DocumentContentNull:
					return new BritezaError("SyncError_DocumentEmpty", ex);
				case SyncDocumentExceptionReason.DocumentInUse:
					return new BritezaError("SyncError_DocumentInUse", ex);
				case SyncDocumentExceptionReason.DocumentForbidden:
					return new BritezaError("SyncError_DocumentForbidden", ex);
				default:
					return new BritezaError("SyncError_DocumentGeneric", ex);
			}
		}

		static BritezaError FactoryChangeSetError(SyncChangesetException ex)
		{
			return new BritezaError("SyncError_ChangesetGeneric", ex);
		}

		static BritezaError FactoryMiscError(SyncMiscException ex)
		{
			// Unlisted reasons map to SyncError_Unknown, the same code TrySyncOperation uses when
			// no factory matches.
			switch (ex.Reason)
			{
				case SyncMiscExceptionReason.IdentifierParse:
					return new BritezaError("SyncError_MiscBadIdentifier", ex);
				case SyncMiscExceptionReason.SyncValueParse:
					return new BritezaError("SyncError_MiscBadSyncValue", ex);
				case SyncMiscExceptionReason.UserNotFound:
					return new BritezaError("SyncError_MiscNoUser", ex);
				default:
					return new BritezaError("SyncError_Unknown", ex);
			}
		}

		/// <summary>
		/// Lazy, so the IoC container is only asked for a logger factory when Logger is first read,
		/// not when the static class is initialized.
		/// </summary>
		static readonly Lazy<ILogger> _logger = new Lazy<ILogger>(() => CoreIoc.Provider.Resolve<ILoggerFactory>().CreateLogger("SnapSyncClient"));
		
		/// <summary>
		/// Runs one full two-way sync and reports progress through logAction. A null server sync
		/// value uploads the whole page set as a new document. A server value equal to the page
		/// set's ends with no changes. Otherwise tokens are compared, and the method may push,
		/// pull, or both, always pushing before pulling.
		/// </summary>
		public static async Task SynchronizeExample( PageSet pageSet, string userId, ISyncServer syncServer, string title, string author, string device, Action<string> logAction, CancellationToken cancellationToken = default)
		{
			var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
			var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
			
			// The database path is needed because the add branch compresses the page set file
			// straight from disk.
			var pageSetPath = pageSet.Execute((db => db.DatabasePath));
			var pageSetUniqueId = pageSet.UniqueId.ToString();
			var pageSetSyncValue = pageSet.SyncValue;
			var currentSyncValueString = await syncServer.GetDocumentCurrentSyncValueAsync(pageSetUniqueId, cancellationToken);

			if (currentSyncValueString == null)
			{
				logAction?.Invoke("Adding PageSet to repo.");
				var compressedPageSetPath = Path.Combine(appPaths.TempDir, Path.GetRandomFileName());
				try
				{
					// CreateNew makes the open fail rather than overwrite a file if the random
					// temp name already exists.
					using (var fileStream = new FileStream(compressedPageSetPath, FileMode.CreateNew))
					{
						SyncUtilities.DeflateFile(pageSetPath, fileStream, false);
						await syncServer.AddUserDocumentAsync(userId, SyncableItemType.SnapPageSet.ToString(),() => fileStream, cancellationToken).ConfigureAwait(false);
					}

					pageSet.Execute(SyncData.Clear);
				}
				finally
				{
					fileStore.DeleteFile(compressedPageSetPath);
				}
				return;
			}
			
			if (!SyncValue.TryParse(currentSyncValueString, out var currentSyncValue)) throw new SyncMiscException(SyncMiscExceptionReason.SyncValueParse);
			if (currentSyncValue.Equals(pageSetSyncValue))
			{
				logAction?.Invoke("PageSet already synchronized.");
				return;
			}
			
			var serverTokensCompressed = await syncServer.GetDocumentCurrentTokensAsync(pageSetUniqueId, currentSyncValueString,cancellationToken);
			cancellationToken.ThrowIfCancellationRequested();
			var serverTokens = SyncableItemTokenSerialization.DeserializeTokens(SyncableItemTokenSerialization.Inflate(serverTokensCompressed));

			var tokens = pageSet.GetSyncableItemTokens();
			var dirtyTokens = pageSet.GetDirtySyncableItemTokens().ToList();

			// In this method the first out list drives pulling and the second drives pushing. The
			// logging labels and the push and pull flags below depend on that order.
			ClientCentricSyncModel.ComputeChangeSetTokens(tokens, dirtyTokens, serverTokens, out var clientChangeSetTokens, out var serverChangeSetTokens);

			cancellationToken.ThrowIfCancellationRequested();

			// Tokens are grouped by their Deleted flag so that LogChanges can print deletions
			// before updates. Each line shows the type, the description and the unique id.
			LogChanges(serverChangeSetTokens.GroupBy(t => t.Deleted).ToDictionary(g => g.Key,
				g => g.Select(t => $"[{t.SyncIdentifier.Type}] {t.Description} ({t.SyncIdentifier.UniqueId})").ToList()), "PUSH", logAction);
			LogChanges(clientChangeSetTokens.GroupBy(t => t.Deleted).ToDictionary(g => g.Key,
				g => g.Select(t => $"[{t.SyncIdentifier.Type}] {t.Description} ({t.SyncIdentifier.UniqueId})").ToList()), "PULL", logAction);

			var pull = clientChangeSetTokens.Count > 0;
            var push = serverChangeSetTokens.Count > 0;

			// With nothing to move either way, the page set adopts the server's sync value and its
			// sync data is cleared.
			if (!push && !pull)
			{
				pageSet.UpdateSyncValue(currentSyncValue);
				pageSet.Execute(SyncData.Clear);
				logAction?.Invoke("PageSet already synchronized.");
				return;
			}

			// A new timestamp sync value is made only when both directions run. The pushed change
			// set carries it, and the pull then asks for it. With push only, the page set's
			// existing sync value is reused.
			var pushSyncValue = push && pull ? new SyncValue(DateTime.UtcNow) : pageSetSyncValue;

			if (push)
			{
				var compressedPageSetPath = Path.Combine(appPaths.TempDir, Path.GetRandomFileName() + ".scs");
				var compressedServerChangeSetPath = Path.Combine(appPaths.TempDir, Path.GetRandomFileName() + ".gz");
				try
				{
					// The change set is built from the push tokens with the server's current value
					// and pushSyncValue. It is then compressed into a second temp file that the
					// upload opens.
					PageSet.ChangeSet.Factory(compressedPageSetPath, pageSet, serverChangeSetTokens, currentSyncValue, pushSyncValue, title, author, device);
					SyncUtilities.DeflateFile(compressedPageSetPath, compressedServerChangeSetPath, false);
					await syncServer.PushChanges(pageSetUniqueId, currentSyncValueString, () => new FileStream(compressedServerChangeSetPath, FileMode.Open), cancellationToken);

					// When a pull follows, clearing waits until the pulled change set has been
					// applied.
					if (!pull)
					{
						pageSet.Execute(SyncData.Clear);
					}
				}
				finally
				{
					fileStore.DeleteFile(compressedServerChangeSetPath);
					fileStore.DeleteFile(compressedPageSetPath);
				}
			}

			if (pull)
			{
				// The pull sends the compressed pull tokens and the page set's original sync
				// value. The server's reply is written through the supplied CreateNew stream into
				// a temp .gz file.
				var clientTokensCompressed = SyncableItemTokenSerialization.Deflate(SyncableItemTokenSerialization.SerializeTokens(clientChangeSetTokens.ToArray()), false);
				// After a push the pull asks for pushSyncValue, otherwise for the server's current
				// value. This local hides the SyncValue type for the rest of the block.
				var SyncValue = push ? pushSyncValue : currentSyncValue;
				var compressedClientChangeSetPath = Path.Combine(appPaths.TempDir, Path.GetRandomFileName() + ".gz");
				await syncServer.PullChanges(pageSetUniqueId, SyncValue.ToString(), clientTokensCompressed, pageSetSyncValue.ToString(),() => new FileStream(compressedClientChangeSetPath, FileMode.CreateNew), cancellationToken);
				var compressedChangeSetPath = Path.Combine(appPaths.TempDir, Path.GetRandomFileName() +".scs");
				try
				{
					// The download is inflated to an .scs file before it is opened. Sync data is
					// cleared only after ApplyTo returns.
					SyncUtilities.InflateFile(compressedClientChangeSetPath, compressedChangeSetPath);
					using (var serverChangeSet = PageSet.ChangeSet.Open(compressedChangeSetPath))
					{
						serverChangeSet.ApplyTo(pageSet);
						pageSet.Execute(SyncData.Clear);
					}
				}
				finally
				{
					fileStore.DeleteFile(compressedClientChangeSetPath);
					fileStore.DeleteFile(compressedChangeSetPath);
				}
			}
		}
		/// <summary>
		/// Like SynchronizeExample, but push-only: every token that ComputeServerKingMeTokens
		/// selects against the server tokens is pushed, dirty or not, and nothing is pulled. The
		/// new-document and already-synchronized branches work as in SynchronizeExample, except
		/// that here SyncData.Clear runs after the temp file has been deleted.
		/// </summary>
		public static async Task KingMeExample(PageSet pageSet, string userId, ISyncServer syncServer, string title, string author, string device, Action<string> logAction, CancellationToken cancellationToken = default)
		{
			var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
			var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
			
			var pageSetPath = pageSet.Execute((db => db.DatabasePath));
			var pageSetUniqueId = pageSet.UniqueId.ToString();
			var pageSetSyncValue = pageSet.SyncValue;
			var currentSyncValueString = await syncServer.GetDocumentCurrentSyncValueAsync(pageSetUniqueId, cancellationToken);

			if (currentSyncValueString == null)
			{
				logAction?.Invoke("Adding PageSet to repo.");
				var compressedPageSetPath = Path.Combine(appPaths.TempDir, Path.GetRandomFileName());
				try
				{
					using (var fileStream = new FileStream(compressedPageSetPath, FileMode.CreateNew))
					{
						SyncUtilities.DeflateFile(pageSetPath, fileStream, false);
						await syncServer.AddUserDocumentAsync(userId, SyncableItemType.SnapPageSet.ToString(),() => fileStream, cancellationToken).ConfigureAwait(false);
					}
				}
				finally
				{
					fileStore.DeleteFile(compressedPageSetPath);
				}
				pageSet.Execute(SyncData.Clear);
				return;
			}
			
			if (!SyncValue.TryParse(currentSyncValueString, out var currentSyncValue)) throw new SyncMiscException(SyncMiscExceptionReason.SyncValueParse);
			if (currentSyncValue.Equals(pageSetSyncValue))
			{
				logAction?.Invoke("PageSet already synchronized.");
				return;
			}
			var serverTokensCompressed = await syncServer.GetDocumentCurrentTokensAsync(pageSetUniqueId, currentSyncValueString, cancellationToken);
			cancellationToken.ThrowIfCancellationRequested();
			var serverTokens = SyncableItemTokenSerialization.DeserializeTokens(SyncableItemTokenSerialization.Inflate(serverTokensCompressed));

			var tokens = pageSet.GetSyncableItemTokens();
			
			// With kingme: ALL tokens will be updated in an unconditional sync op
			var serverKingMeChangeSetTokens = ClientCentricSyncModel.ComputeServerKingMeTokens(tokens, serverTokens);

			cancellationToken.ThrowIfCancellationRequested();
			
			LogChanges(serverKingMeChangeSetTokens.GroupBy(t => t.Deleted).ToDictionary(g => g.Key,
				g => g.Select(t => $"[{t.SyncIdentifier.Type}] {t.Description} ({t.SyncIdentifier.UniqueId})").ToList()), "PUSH", logAction);

			var push = serverKingMeChangeSetTokens.Count > 0;
			
			// Dirty tokens are read only to choose the sync value. With none, the page set gets a
			// fresh timestamp that keeps its current SyncHash, and that refreshed value becomes
			// pushSyncValue. With any dirty token, the original page set value is pushed.
			var dirtyTokens = pageSet.GetDirtySyncableItemTokens().ToList();
			
			var updateSyncValue = dirtyTokens.Any();
			if (!updateSyncValue)
			{
				pageSet.UpdateSyncValue(new SyncValue(DateTime.UtcNow, pageSet.SyncValue.SyncHash));
				pageSetSyncValue = pageSet.SyncValue;
			}

			var pushSyncValue = pageSetSyncValue;

			if (push)
			{
				var compressedPageSetPath = Path.Combine(appPaths.TempDir, Path.GetRandomFileName() + ".scs");
				var compressedServerChangeSetPath = Path.Combine(appPaths.TempDir, Path.GetRandomFileName() + ".gz");
				try
				{
					PageSet.ChangeSet.Factory(compressedPageSetPath, pageSet, serverKingMeChangeSetTokens,
						currentSyncValue, pushSyncValue, title, author, device);
					SyncUtilities.DeflateFile(compressedPageSetPath, compressedServerChangeSetPath, false);
					await syncServer.PushChanges(pageSetUniqueId, currentSyncValueString,
						() => new FileStream(compressedServerChangeSetPath, FileMode.Open), cancellationToken);
					// Must always be cleared on a kingme.
					pageSet.Execute(SyncData.Clear);
				}
				finally
				{
					fileStore.DeleteFile(compressedServerChangeSetPath);
					fileStore.DeleteFile(compressedPageSetPath);
				}
			}
		}
		
		/// <summary>
		/// An empty dictionary logs nothing, not even the operation header. Otherwise deletions
		/// (key true) print before updates (key false), each tab-indented under the header.
		/// </summary>
		private static void LogChanges(IReadOnlyDictionary<bool, List<string>> changeDictionary, string operation, Action<string> logAction)
		{
			if (changeDictionary.Count == 0) return;
			logAction?.Invoke($"{operation}:");
			if (changeDictionary.ContainsKey(true)) foreach (var item in changeDictionary[true]) logAction?.Invoke($"\tDELETE: {item}");
			if (changeDictionary.ContainsKey(false)) foreach (var item in changeDictionary[false]) logAction?.Invoke($"\tUPDATE: {item}");
		}
    }
}
