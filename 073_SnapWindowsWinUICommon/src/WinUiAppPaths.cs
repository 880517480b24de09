/*
 * Gives the app's folder paths from the packaged app's local, temporary and install locations,
 * read once at construction.
 */
using Snap.Core.Services;
using System.IO;
using Windows.Storage;

namespace Snap.Windows.WinUI.Common
{
    public class WinUiAppPaths : IAppPaths
    {
        public WinUiAppPaths()
        {
            UserDataDir = ApplicationData.Current.LocalFolder.Path;
            TempDir = ApplicationData.Current.TemporaryFolder.Path;
            // Read-only data sits inside the install folder under Assets\Data.
            ReadonlyAppDataDir = Path.Combine(global::Windows.ApplicationModel.Package.Current.InstalledLocation.Path, "Assets", "Data");
            AppRootDir = global::Windows.ApplicationModel.Package.Current.InstalledLocation.Path;
        }
        public string ReadonlyAppDataDir { get; }

        public string TempDir { get; }

        public string UserDataDir { get; }

        public string AppRootDir { get; }
    }
}
