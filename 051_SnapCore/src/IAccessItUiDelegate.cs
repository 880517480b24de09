using System.Threading.Tasks;
using Briteza.AccessIt;

namespace Snap.Core
{
    /// <summary>
    /// The user interface the AccessIt service talks through: it shows notices and lets the user pick
    /// a device.
    /// </summary>
    public interface IAccessItUiDelegate
    {
        void Notify(AccessItNotification notification);

        /// <summary>
        /// Lets the user choose among the devices the scanner finds; null when none was chosen.
        /// </summary>
        Task<IAccessItDevice> QueryForDevice(IAccessItDeviceScanner deviceScanner);
    }
}
