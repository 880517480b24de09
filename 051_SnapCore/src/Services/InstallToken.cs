using Snap.Core.EntityModel;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// Represents the state of a particular installable entity
    /// </summary>
    public enum InstallState
    {
        /// <summary>
        /// The installable entity is not installed, it is available for download from the cloud.
        /// </summary>
        AvailableForDownload,


        /// <summary>
        /// The installable entity is not downloaded. Trying to download it.
        /// </summary>
        DownloadQueued,

        /// <summary>
        /// An installable entity is currently connecting to the server to pull the item.
        /// </summary>
        Connecting,

        /// <summary>
        /// The installable entity is currently downloading.
        /// </summary>
        DownloadInProgress,

        /// <summary>
        /// The installable entity is downloaded.
        /// </summary>
        Downloaded,

        /// <summary>
        /// An installable entity is currently installing.
        /// </summary>
        InstallInProgress,

        /// <summary>
        /// An installable entity is installed
        /// </summary>
        Installed,

        /// <summary>
        /// Installable entity failed to download or install
        /// </summary>
        Failed
    }

    /// <summary>
    /// Callback interface to inform the installer of changes to the installation state.
    /// </summary>
    public interface IInstallToken : System.IDisposable
    {
        /// <summary>
        /// Raised when the installation has reached some stage of operation <code>InstallState</code>
        /// </summary>
        event OnInstallStateChangedHandler StateChanged;

        /// <summary>
        /// Raised when the installation task has been complete (successfully or failed)
        /// </summary>
        event OnInstallCompletedHandler InstallCompleted;

        /// <summary>
        /// Called by the user to initiate installation on the provider.
        /// </summary>
        /// <returns></returns>
        void StartInstallation();

        /// <summary>
        /// Cancels the installation request as necessary.
        /// </summary>
        void CancelInstallation();


        /// <summary>
        /// The current state of the installation.
        /// </summary>
        InstallState State { get; }

        /// <summary>
        /// The item being downloaded and installed.
        /// </summary>
        IDownloadableItemInfo ItemInfo { get; }

        /// <summary>
        /// How much of the download has arrived, from 0 to 100.
        /// </summary>
        float DownloadPercentage { get; }


    }


    /// <summary>
    /// Callback signature given to Token 
    /// </summary>
    /// <param name="sender">the installtoken that generated the event.</param>
    /// <param name="newState">the new state the install token has transitioned to</param>
    public delegate void OnInstallStateChangedHandler(IInstallToken sender, InstallState newState);

    /// <summary>
    /// Callback signature given to Token
    /// </summary>
    /// <param name="sender">the installtoken that generated the event.</param>
    /// <param name="wasCancelled">true if the install was cancelled</param>
    public delegate void OnInstallCompletedHandler(IInstallToken sender, bool wasCancelled);
}
