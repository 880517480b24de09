using Snap.Core.EntityModel;
using Snap.Core.IO;
using System;
using Snap.Core.ProductManagement.Snap;

namespace Snap.Core.Services
{
    /// <summary>
    /// Delegate raised when a restore operation is completed
    /// </summary>
    public delegate void OnRestoreCompleted();

    /// <summary>
    /// Reasons why a user restore may have a conflict with something
    /// </summary>
    public enum UserRestoreConflict
    {
        /// <summary>
        /// Two users with the same guid exist
        /// </summary>
        UserAlreadyExists,

        /// <summary>
        /// Two users with the same name exist (but objectid are different)
        /// </summary>
        UserNameAlreadyExists
    }

    /// <summary>
    /// Interface to represent a restore task.  Call Start to initiate the task.
    /// </summary>
    public interface IRestoreTask
    {
        /// <summary>
        /// The start method begins the restore operation in the background
        /// </summary>
        void Start();
    }

    /// <summary>
    /// callback given to requestor when ResourceMustBeFetchedFirst exception is thrown
    /// </summary>
    /// <param name="localizedError">localized error string</param>
    /// <param name="errorHandled">whether the caller should assume the error is handled (e.g., have shown message) or hasn't been dealt with</param>
    public delegate void OnRestoreFailed(string localizedError, bool errorHandled);

    /// <summary>
    /// Validity result of a user restore
    /// </summary>
    public enum UserRestoreValidity
    {
        /// <summary>
        /// All clear
        /// </summary>
        OK,

        /// <summary>
        /// Snap version installed is less than the version of Snap that created the backup.
        /// </summary>
        NewVersionRequired,

        /// <summary>
        /// The user.settings/usermanifest.json file is invalid
        /// </summary>
        InvalidUserSettings,

        /// <summary>
        /// The pageset isn't found in the file or invalid
        /// </summary>
        InvalidPageSet,

        /// <summary>
        /// Not enough space on the device for restore
        /// </summary>
        NotEnoughSpace,

        /// <summary>
        /// Can't unpack this file
        /// </summary>
        CorruptFile,

        /// <summary>
        /// Other failure
        /// </summary>
        OtherError
    }
}
