using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using WinRT;
using NLogManager = NLog.LogManager;
using System.Diagnostics;
using PInvoke;
using User32 = PInvoke.User32;
using Snap.Windows.WinUI.Common;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;
using System.Threading;
using Microsoft.UI.Dispatching;
using Snap.Core;
using global::Windows.ApplicationModel.Activation;
using global::Windows.Storage;
using Snap.Core.Ioc;
using Snap.Core.Utilities;

namespace Snap.Windows.WinUI.OEM
{
    class Program
    {
        [DllImport("kernel32.dll")]
        static extern int GetCurrentThreadId();

        /// <summary>
        /// WinUI must run on a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Must come before any WinRT call, including the AppInstance calls in
            // DecideRedirection.
            ComWrappersSupport.InitializeComWrappers();

            // A launch that handed off to the running copy never starts XAML. It only flushes logs
            // and exits.
            if (!DecideRedirection(out var isPrimaryInstance))
            {
                Application.Start((p) => {
                    // Lets awaits inside App resume on the UI thread's dispatcher.
                    var context = new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread());
                    SynchronizationContext.SetSynchronizationContext(context);
                    new App(isPrimaryInstance);
                });
            }
            // Waits at most one second for pending log writes, on both paths.
            NLogManager.Flush(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Returns true when this launch forwarded its activation and should exit. A second launch
        /// beside a running "Power User" window is not redirected; it starts its own App as a
        /// non-primary instance.
        /// </summary>
        private static bool DecideRedirection(out bool isPrimaryInstance)
        {
            bool isRedirect = false;
            var activatedEventArgs = AppInstance.GetCurrent().GetActivatedEventArgs();
            // The first process to register this key owns it. Later launches get that owner back
            // instead.
            var keyInstance = AppInstance.FindOrRegisterForKey("weldezo-oem");

            if (keyInstance.IsCurrent)
            {
                isPrimaryInstance = true;
                keyInstance.Activated += OnActivated;
            }
            else
            {
                isPrimaryInstance = false;
                isRedirect = !IsInstanceRunningAsPowerUser(keyInstance);
                if (isRedirect)
                {
                    // Executing in a Task like this is a hack around restrictions on sync calls on UI threads.
                    // This is necessary only to the extent that WinUI/Windows doesn't have its own sync context that we
                    // can use to make an invoke happen.
                    var redirectSemaphore = new Semaphore(0, 1);
                    Task.Run(() =>
                    {
                        RedirectActivationToAsyncHackaround(keyInstance.ProcessId, activatedEventArgs).Wait();
                        redirectSemaphore.Release();
                    });
                    // Main must not return until the handoff finishes, since the process exits
                    // right after.
                    redirectSemaphore.WaitOne();
                }
            }

            return isRedirect;
        }

        private static void OnActivated(object sender, AppActivationArguments args)
        {
            if (Microsoft.UI.Xaml.Application.Current is not SnapApplicationCore appCore)
            {
                return;
            }

            // Protocol URI activations in this application wind up here, so route them to our URI handler.
            // Note that SnapApplicationCore also has handling to handle the first instance launched by Windows into the current session and handle its URI.
            Uri? protocolUri = null;
            // Only protocol activations with an absolute URI are forwarded. Any other activation
            // just brings the window forward.
            if (args?.Data is not null && ActivationHasAbsoluteUri((IActivatedEventArgs)args.Data))
            {
                protocolUri = ((ProtocolActivatedEventArgs)args.Data).Uri;
            }

            // Activated may be raised off the UI thread, so window work is queued to the window's
            // dispatcher.
            appCore.MainWindow?.DispatcherQueue.TryEnqueue(() =>
            {
                var window = appCore.MainWindow;
                if (window is null)
                {
                    return;
                }

                window.Activate();
                nint windowHandle = global::WinRT.Interop.WindowNative.GetWindowHandle(window);
                // A zero handle means no native window yet. The URI is still handled.
                if (windowHandle != IntPtr.Zero)
                {
                    PInvoke.User32.SetForegroundWindow(windowHandle);
                }

                if (protocolUri is not null)
                {
                    CoreIoc.Provider.Resolve<OpenUriHandler>().HandleUri(protocolUri);
                }
            });
        }

        private static bool ActivationHasAbsoluteUri(IActivatedEventArgs args)
        {
            // The protocol kind alone is not enough; the URI must also be present.
            return args.Kind == ActivationKind.Protocol && (args as ProtocolActivatedEventArgs)?.Uri?.AbsoluteUri is not null;
        }

        // This may execute synchronously until it hits the first async line (at which point)... but it will return first (since it's async).
        private static async Task RedirectActivationToAsyncHackaround(uint processId, AppActivationArguments args)
        {
            Uri? protocolUri = null;
            if (args?.Data is not null && ActivationHasAbsoluteUri((IActivatedEventArgs)args.Data))
            {
                protocolUri = ((ProtocolActivatedEventArgs)args.Data).Uri;
            }

            try
            {
                if (protocolUri is not null)
                {
                    // We need to redirect the URI to the alternative version of this process.
                    // Since we're about to suspend the current process, we need to be able to hand off a reference to an open file or similar that the other process can read to get the URI out.
                    var handoffFile = await ApplicationData.Current.LocalFolder.CreateFileAsync("protocol.uri", CreationCollisionOption.ReplaceExisting);
                    // Replacing the file keeps a URI from an earlier launch from being read. If
                    // encryption yields nothing, the file stays empty.
                    var encryptedUriString = StringEncrypter.Encrypt(protocolUri.OriginalString);
                    if (encryptedUriString is not null && encryptedUriString.Length > 0)
                    {
                        await FileIO.WriteBytesAsync(handoffFile, encryptedUriString);
                    }
                }

                var redirect_proc = Process.GetProcessById((int)processId);
                nint redirect_proc_show = redirect_proc.MainWindowHandle;
                // If the running copy has no main window handle, nothing is brought forward.
                if (redirect_proc_show != IntPtr.Zero)
                {
                    int foreground_thread = User32.GetWindowThreadProcessId(User32.GetForegroundWindow(), out _);
                    // A zero thread ID means the lookup failed, so focus is left unchanged.
                    if (foreground_thread == 0) return;

                    int current_thread = GetCurrentThreadId();
                    if (current_thread == 0) return;

                    User32.WindowShowStyle window_mode = User32.WindowShowStyle.SW_SHOW;
                    User32.WINDOWPLACEMENT placement = User32.GetWindowPlacement(redirect_proc_show);
                    // Minimized windows are restored and maximized ones stay maximized. Anything
                    // else is shown normally.
                    if (placement.showCmd == User32.WindowShowStyle.SW_SHOWMINIMIZED) window_mode = User32.WindowShowStyle.SW_RESTORE;
                    else if (placement.showCmd == User32.WindowShowStyle.SW_SHOWMAXIMIZED) window_mode = User32.WindowShowStyle.SW_SHOWMAXIMIZED;

                    // Joining input with the foreground thread lets SetForegroundWindow take
                    // effect from this process. The join is undone right after.
                    User32.AttachThreadInput(foreground_thread, current_thread, true);
                    User32.ShowWindow(redirect_proc_show, window_mode);
                    User32.SetForegroundWindow(redirect_proc_show);
                    User32.AttachThreadInput(foreground_thread, current_thread, false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Any failure, including an exited process, no main window or a blank title, counts as not
        /// Power User, so the launch is redirected.
        /// </summary>
        private static bool IsInstanceRunningAsPowerUser(AppInstance instance)
        {
            try
            {
                var proc = Process.GetProcessById((int)instance.ProcessId);
                if (proc == null)
                {
                    return false;
                }

                var hwnd = proc.MainWindowHandle;
                if (hwnd == IntPtr.Zero)
                {
                    return false;
                }

                var title = User32.GetWindowText(hwnd);
                if (string.IsNullOrWhiteSpace(title))
                {
                    return false;
                }
                return title.Contains("Power User");
            }
            catch
            {
                return false;
            }
        }
    }
}
