/*
 * Checks whether a target named by a URI can be launched on Windows and launches it. File URIs
 * count as installed when the file exists, and they are started through ShellExecuteEx on a
 * background task, with the unescaped query passed as one argument string. The "applet" scheme
 * always counts as installed. Other schemes are asked of the Windows Launcher, and if it reports
 * them unsupported, a registry class key for the scheme is checked instead. Before launching, the
 * foreground window can be minimized, and for one scheme an already running process window is
 * brought to the front instead of launching again.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Snap.Core.Ioc;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.System;

namespace Snap.Windows.WinUI.Common
{
    public class WinUiAppLauncher : IPlatformAppLauncher
    {
        /// <summary>
        /// Store product id, put into ReviewAppUri.
        /// </summary>
        private readonly string _applicationId;
        /// <summary>
        /// Resolved when the instance is built, so the container must be ready before construction.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WinUiAppLauncher>>();

        public WinUiAppLauncher(string applicationId)
        {
            _applicationId = applicationId;
        }

        /// <summary>
        /// Any URI whose text contains one of these strings is reported as unavailable by
        /// IsAvailableForPlatform; it currently yields only the shortcuts URI.
        /// </summary>
        private IEnumerable<string> BlacklisterUriForPlatform
        {
            get
            {
                yield return ShortcutsUri;
            }
        }

        public string UriForSelf => "com.examplevendor.snap:";

        public string StudentCenterUri => "com.examplevendor.scmp:";

        public string CommunicatorUri => "com.examplevendor.communicator5:";

        public string GridUri => "com.examplevendor.grid3:";

        public string TouchAdaptiveSettingsUri => "com.examplevendor.hardwaresettings:";

        public string ReviewAppUri => $"ms-windows-store://review/?ProductId={_applicationId}";

        public string ScreenMirrorUri => "com.examplevendor.screenmirror:";

        public string ComputerControlUri => "com.examplevendor.computercontrol.launcher:";

        public string EyeFxUri => $"com.sensoryguru.magiceyefx:";

        public string MicPrivacySettingAppUri => "ms-settings:privacy-microphone";

        public string CameraPrivacySettingAppUri => "ms-settings:privacy-webcam";

        public string Boardmaker7Uri => "boardmakerplayer://";

        public string TDBrowseUri => $"com.examplevendor.browse.launcher:";

        public string TDPhoneUri => $"com.examplevendor.phone.launcher:";

        public string TDSwitcherUri => $"com.examplevendor.switcher:";

        public string SensoryEyeFx2Uri => $"com.sensoryguru.sensoryeyefx:";

        public string TDTalkUri => $"com.examplevendor.talk.launcher:";

        public string ShortcutsUri => $"shortcuts://run-shortcut";

        /// <summary>
        /// Compared against the URI scheme, not the host.
        /// </summary>
        static private readonly string AppletHost = "applet";

        public async Task<bool> IsInstalled(Uri appUri)
        {
            if (appUri != null)
            {
                // File URIs skip the Launcher query entirely; existence on disk is the whole test.
                if (appUri.IsFile)
                {
                    return File.Exists(appUri.LocalPath);
                }

                if (appUri.Scheme.Equals(AppletHost, StringComparison.Ordinal))
                {
                    return true;
                }

                // The Launcher query runs first, and the registry is consulted only when it
                // answers NotSupported.
                var status = await Launcher.QueryUriSupportAsync(appUri, LaunchQuerySupportType.Uri);

                if (status == LaunchQuerySupportStatus.NotSupported)
                {
                    try
                    {
                        // A key under HKEY_CLASSES_ROOT named after the scheme is treated as a
                        // registered handler; any error reading the registry counts as not
                        // installed.
                        bool isSupported = Registry.ClassesRoot.OpenSubKey(appUri.Scheme) != null;
                        status = isSupported ? LaunchQuerySupportStatus.Available : LaunchQuerySupportStatus.AppNotInstalled;

                    }
                    catch (Exception)
                    {
                        //Handle any exception that may occur, and set status to not installed.
                        status = LaunchQuerySupportStatus.AppNotInstalled;
                    }
                }

                // Only Available counts; AppNotInstalled and every other status give false.
                return LaunchQuerySupportStatus.Available == status;
            }

            return false;
        }


        public Task<bool> IsAvailableForPlatform(Uri appUri)
        {
            return Task.FromResult(!BlacklisterUriForPlatform.Any(uri => appUri.OriginalString.Contains(uri, StringComparison.OrdinalIgnoreCase)));
        }

        public Task<bool> IsAvailableOnClosedDevice(Uri appUri)
        {
            // Every URI is reported available on a closed device.
            return Task.FromResult(true);
        }

        public Task<bool> LaunchEmbeddedAsync(Uri appUri)
        {
            return LaunchAsync(appUri, minimizeCurrentApp: true);
        }
        public async Task<bool> LaunchAsync(Uri appUri, bool minimizeCurrentApp)
        {
            var uriPath = new Uri(appUri.GetLeftPart(UriPartial.Path));

            if (uriPath.IsFile)
            {
                var query = appUri.Query;
                if (!string.IsNullOrEmpty(query))
                {
                    // Continuing the example, "?x%20y" becomes "?x y", and the trim below leaves
                    // "x y" as the argument string.
                    query = Uri.UnescapeDataString("?" + query.TrimStart('?'));
                }

                // handling these as file launch requests so that any query parameters are parsed
                // the way we want - a complete single argument to the process.
                query = query.TrimStart('?');
                // The launch is queued on the thread pool, so the true returned next means only
                // that the request was started, not that the process ran.
                Task.Run(() => HandleFileLaunchRequest(uriPath, query.Trim(), minimizeCurrentApp)).FireAndForget(_logger);
                return true;
            }

            // Only the screen-mirror scheme can take this path; every other URI falls through to a
            // normal launch.
            if (TryBringRunningAppToForeground(uriPath, minimizeCurrentApp))
            {
                return true;
            }

            if (minimizeCurrentApp)
            {
                // Minimizes whichever window is in the foreground at this moment.
                MinimizeSnap();
            }

            // Rebuilds the URI with the original escaped query and the original fragment appended
            // to the path.
            return await Launcher.LaunchUriAsync(new Uri(uriPath.OriginalString + appUri.Query + appUri.Fragment));
        }

        private static void MinimizeSnap()
        {
            NativeMethods.ShowWindow(NativeMethods.GetForegroundWindow(), (int)NativeMethods.ShowCommands.SW_MINIMIZE);
        }

        static private bool TryBringRunningAppToForeground(Uri uri, bool allowMinimize)
        {
            if (uri.Scheme != "com.examplevendor.screenmirror")
            {
                return false;
            }

            // The first process with this fixed name is used; if none is running, a normal launch
            // follows.
            var processes = Process.GetProcessesByName("scrcpy-noconsole");

            if (processes.Length == 0)
            {
                return false;
            }

            // A zero handle means the process has no main window to show, so the caller launches
            // instead.
            var handle = processes[0].MainWindowHandle;

            if (handle == IntPtr.Zero)
            {
                return false;
            }

            // Captured before switching, so the minimize below hits the window that was in front
            // before, not the restored one.
            var foregroundWindow = NativeMethods.GetForegroundWindow();

            // Restore only when minimized, so a visible window keeps its current size and
            // position.
            if (NativeMethods.IsIconic(handle))
            {
                NativeMethods.ShowWindow(handle, (int)NativeMethods.ShowCommands.SW_RESTORE);
            }
            NativeMethods.SetForegroundWindow(handle);

            if (allowMinimize)
            {
                _ = NativeMethods.ShowWindow(foregroundWindow, (int)NativeMethods.ShowCommands.SW_MINIMIZE);
            }

            return true;
        }


        static private void HandleFileLaunchRequest(Uri fileUri, string arguments, bool allowMinimize)
        {
            // LocalPath turns the file URI into a Windows path; an empty path ends the request
            // without launching.
            var file = fileUri.LocalPath;
            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            // Read before ShellExecuteEx so the same window becomes the owner of the launch and
            // the target of the minimize.
            var foregroundWindow = NativeMethods.GetForegroundWindow();

            var info = new NativeMethods.SHELLEXECUTEINFO();
            // ShellExecuteEx needs cbSize set to the marshalled struct size to accept the
            // structure.
            info.cbSize = Marshal.SizeOf(info);
            // With no mask flags, no process handle is asked for, so hProcess stays zero.
            info.fMask = 0;
            info.hwnd = foregroundWindow;
            info.lpVerb = "open";
            info.lpFile = file;
            info.lpParameters = arguments;
            info.lpDirectory = string.Empty;
            // The started program is asked to show its window restored.
            info.nShow = (int)NativeMethods.ShowCommands.SW_RESTORE;
            info.hInstApp = IntPtr.Zero;
            info.lpIDList = IntPtr.Zero;
            info.lpClass = string.Empty;
            info.hkeyClass = IntPtr.Zero;
            info.dwHotKey = 0;
            info.hIcon = IntPtr.Zero;
            info.hProcess = IntPtr.Zero;

            if (allowMinimize)
            {
                _ = NativeMethods.ShowWindow(foregroundWindow, (int)NativeMethods.ShowCommands.SW_MINIMIZE);
            }
            // The success result is ignored; a failed launch is not reported to the caller.
            NativeMethods.ShellExecuteEx(ref info);
        }

        /// <summary>
        /// P/Invoke declarations for the shell and window calls used above.
        /// </summary>
        static private class NativeMethods
        {
            /// <summary>
            /// Field order must match the native SHELLEXECUTEINFO layout, since the struct is
            /// marshalled in declaration order.
            /// </summary>
            public struct SHELLEXECUTEINFO
            {
                public int cbSize;
                public uint fMask;
                public IntPtr hwnd;
                [MarshalAs(UnmanagedType.LPTStr)]
                public string lpVerb;
                [MarshalAs(UnmanagedType.LPTStr)]
                public string lpFile;
                [MarshalAs(UnmanagedType.LPTStr)]
                public string lpParameters;
                [MarshalAs(UnmanagedType.LPTStr)]
                public string lpDirectory;
                public int nShow;
                public IntPtr hInstApp;
                public IntPtr lpIDList;
                [MarshalAs(UnmanagedType.LPTStr)]
                public string lpClass;
                public IntPtr hkeyClass;
                public uint dwHotKey;
                public IntPtr hIcon;
                public IntPtr hProcess;
            }

            /// <summary>
            /// CharSet.Auto marshals the LPTStr strings as Unicode on Windows, so the wide version
            /// of the call is used.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Auto)]
            public static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

            [DllImport("user32.dll")]
            public static extern IntPtr GetForegroundWindow();

            [DllImport("user32.dll")]
            public static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            public static extern bool IsIconic(IntPtr hWnd);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);



            /// <summary>
            /// ShowWindow() Commands
            /// </summary>
            public enum ShowCommands : int
            {
                SW_HIDE = 0,
                SW_SHOWNORMAL = 1,
                SW_NORMAL = 1,
                SW_SHOWMINIMIZED = 2,
                SW_SHOWMAXIMIZED = 3,
                SW_MAXIMIZE = 3,
                SW_SHOWNOACTIVATE = 4,
                SW_SHOW = 5,
                SW_MINIMIZE = 6,
                SW_SHOWMINNOACTIVE = 7,
                SW_SHOWNA = 8,
                SW_RESTORE = 9,
                SW_SHOWDEFAULT = 10,
                SW_FORCEMINIMIZE = 11,
                /// <summary>
                /// Aliases share values: SW_NORMAL equals SW_SHOWNORMAL, and SW_MAX equals
                /// SW_FORCEMINIMIZE, the highest command.
                /// </summary>
                SW_MAX = 11
            }
        }

    }
}
