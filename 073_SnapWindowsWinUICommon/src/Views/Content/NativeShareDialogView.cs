/*
 * Opens the Windows share sheet for a given window and fills the share request from a view model.
 * The constructor gets the window's DataTransferManager through a COM interop interface,
 * subscribes to DataRequested and then shows the share UI. When data is requested, the handler
 * copies the view model's labels, text and optional HTML into the package, detaches itself and
 * runs the view model's cancel command. Dispose removes the subscription only if the handler has
 * not already done so.
 */
using System;
using System.Runtime.InteropServices;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Streams;
using Microsoft.UI.Xaml;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.Ioc;
using Snap.Core.Services;
using WinRT; //for MarshalInterface<T> defination.
using WinRT.Interop; // for WindowNative

namespace Snap.Windows.WinUI.Common.Views.Content
{
    public class NativeShareDialogView : IDisposable
    {
        private readonly DataTransferManager _dataTransferManager;
        private readonly IApplicationInfo _appInfo = CoreIoc.Provider.Resolve<IApplicationInfo>();
        /// <summary>
        /// Set only by OnDataRequested after it detaches itself, so that Dispose does not remove
        /// the handler a second time.
        /// </summary>
        private bool _eventDisposed;

        public NativeShareDialogView(NativeShareDialogViewModel viewModel, Window window)
        {
            ViewModel = viewModel;
            _dataTransferManager = DataTransferManagerHelper.GetForWindow(window);
            // The handler is attached before the share UI is shown, so it is in place when the
            // sheet asks for data.
            _dataTransferManager.DataRequested += OnDataRequested;
            DataTransferManagerHelper.ShowShareUIForWindow(window);
        }

        public NativeShareDialogViewModel ViewModel { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_eventDisposed)
            {
                _dataTransferManager.DataRequested -= OnDataRequested;
            }
        }

        private void OnDataRequested(DataTransferManager sender, DataRequestedEventArgs args)
        {
            var request = args.Request;
            request.Data.Properties.ApplicationName = _appInfo.GetLocalizedApplicationName();
            request.Data.Properties.Thumbnail = RandomAccessStreamReference.CreateFromUri(_appInfo.GetLogo());
            request.Data.Properties.Title = ViewModel.TitleLabel;
            request.Data.Properties.Description = ViewModel.DescriptionLabel;
            request.Data.RequestedOperation = DataPackageOperation.Copy;
            // Plain text is always supplied; HTML is added as a second format only when
            // HtmlContent is non-empty.
            request.Data.SetText(ViewModel.Content);

            if (!string.IsNullOrEmpty(ViewModel.HtmlContent))
            {
                request.Data.SetHtmlFormat(HtmlFormatHelper.CreateHtmlFormat(ViewModel.HtmlContent));
            }
            
            // Each view instance serves one request: it detaches here, then reports
            // ModalResult.Cancel through the cancel command if one is set.
            _dataTransferManager.DataRequested -= OnDataRequested;
            _eventDisposed = true;
            ViewModel.CancelCommand?.Execute(ModalResult.Cancel);
        }

        private static class DataTransferManagerHelper
        {
            private static readonly Guid DataTransferManagerInteropInterfaceId = new Guid(
                0xa5caee9b, 0x8708, 0x49d1, 0x8d, 0x36, 0x67, 0xd2,
                0x5a, 0x8d, 0xa0, 0x0c);

            /// <summary>
            /// Re-obtained on every access by casting the DataTransferManager class object through
            /// CsWinRT's As.
            /// </summary>
            private static IDataTransferManagerInterop DataTransferManagerInterop =>
                DataTransferManager.As<IDataTransferManagerInterop>();

            public static DataTransferManager GetForWindow(Window window)
            {
                var hwnd = WindowNative.GetWindowHandle(window);
                // Copied into a local because the interop method takes the interface id by ref.
                Guid iid = DataTransferManagerInteropInterfaceId;
                // The interop call returns a raw ABI pointer, and FromAbi wraps it as the
                // projected DataTransferManager.
                return MarshalInterface<DataTransferManager>.FromAbi(DataTransferManagerInterop.GetForWindow(hwnd, ref iid));
            }

            public static void ShowShareUIForWindow(Window window)
            {
                var hwnd = WindowNative.GetWindowHandle(window);
                // Targets the window by its native handle.
                DataTransferManagerInterop.ShowShareUIForWindow(hwnd);
            }

            // Definition for IDataTransferManagerInterop that is used to access this WinRT API from unpackaged desktop app
            [ComImport]
            [Guid("3A3DCD6C-3EAB-43DC-BCDE-45671CE800C8")]
            [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
            public interface IDataTransferManagerInterop
            {
                /// <summary>
                /// Returns an unmanaged interface pointer for riid, which the caller must wrap.
                /// </summary>
                IntPtr GetForWindow([In] IntPtr appWindow, [In] ref Guid riid);

                void ShowShareUIForWindow(IntPtr appWindow);
            }
        }
    }
}
