/*
 * Declares backup and restore of a user: BackupUser writes a user through a provided stream,
 * PrecheckUserRestore reads an archive and delivers an IUserRestoreState through the generic
 * progress callback, and PrepareForRestore takes that prechecked state. Restore therefore runs
 * precheck first, then prepare.
 */
using Snap.Core.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Snap.Core.Services
{
    public interface IUserBackupRestoreService
    {
        void BackupUser(IUserDescriptor userDescriptor, Func<Stream> writeStreamProvider, IOperationProgressCallback progressCallback, CancellationToken cancellationToken = default(CancellationToken));
        void PrecheckUserRestore(Func<Stream> backupArchiveStreamProvider, QuadaDorLoginToken quadaDorLoginToken, IReadOnlyList<IUserDescriptor> existingUsers, Func<string, NameValidationResult> nameValidator, IOperationProgressCallback<IUserRestoreState> progressCallback, CancellationToken cancellationToken = default(CancellationToken));
        bool PrepareForRestore(IUserRestoreState precheckedState, IEnumerable<IUserDescriptor> existingUsers, CancellationToken cancellationToken = default(CancellationToken));
    }
}
