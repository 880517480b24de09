using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// Interface to get windows to minmize or close etc.
    /// </summary>
    public interface IWindowingService
    {
        /// <summary>
        /// This method will minimize all windows that are necessary to cover the screen so that the desktop is revealed.
        /// The Snap application will not be minimized.
        /// This method will only work in certain hosting environments where the scaffolds are known to the application via the IStartupInfo service <br />
        /// For instance, in a standalone game situation, a another non-Snap app will be displaying at the specified locations.  So this method will cause
        /// all those apps to minimize.  In the case of Snap hosting a game, it will minimize the active window.  Or in the case of the Desktop Switcher,
        /// the Desktop Switcher window will minimize to reveal the desktop.  <br />
        /// If the device is closed, this method will return false and nothing will happen. <br />
        /// </summary>
        /// <returns></returns>
        Task<bool> MinimizeAsync();
    }
}
