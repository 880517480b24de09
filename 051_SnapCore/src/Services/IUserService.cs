/*
 * Manages users: the current user, an observable list of user descriptors, selecting, creating,
 * renaming and deleting users, name validation for users and page sets, listing a user's page
 * sets, and backup and restore. Restore runs in two steps: PrecheckUserRestore delivers an
 * IUserRestoreState through its progress callback, and InstallUserAsync consumes that state and
 * returns a user descriptor. SetCurrentUser takes the initial page set mode and whether to log out
 * when switching to a different user, and the service exposes property-change notification.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Storage;

namespace Snap.Core.Services
{
    public interface IUserService : INotifyPropertyChanged
    {
        IUser CurrentUser { get; }
        ReadOnlyObservableCollection<IUserDescriptor> Users { get; }
        bool SetCurrentUser(IUserDescriptor descriptor, PageSetMode pageSetInitialMode, bool logoutIfDifferentUser);
        IUserDescriptor CreateUser(NewUserOptions options);
        void RenameUser(IUserDescriptor descriptor, string newName);
        bool DeleteUser(IUserDescriptor userDescriptor);
        NameValidationResult ValidateNewUserName(string name);
        NameValidationResult ValidateNewPageSetName(string name, IUserDescriptor descriptor = null);
        IEnumerable<IPageSetDescriptor> GetPageSets(IUserDescriptor userDescriptor);
        void BackupUser(IUserDescriptor userDescriptor, Func<Stream> writeStreamProvider, CancellationToken cancellationToken, IOperationProgressCallback progressCallback);
        void PrecheckUserRestore(Func<Stream> backupArchiveStreamProvider, QuadaDorLoginToken quadaDorLoginInfo, IOperationProgressCallback<IUserRestoreState> progressCallback, CancellationToken cancellationToken = default(CancellationToken));
        Task<IUserDescriptor> InstallUserAsync(IUserRestoreState precheckedState, CancellationToken cancellationToken = default(CancellationToken));
    }
}
