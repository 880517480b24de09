/*
 * Shows a camera-permission dialog whose view model calls back into the view to test camera
 * access. The test opens a video-only capture, leaves the dialog open when access is denied, and
 * closes it through the view model's close command once capture starts.
 */
using System;
using System.Threading.Tasks;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
	public sealed partial class CameraPermissionDialogView : SnapDialog
	{
		public CameraPermissionDialogView(CameraPermissionDialogViewModel viewModel) :
			base("SnapContentDialogStyle")
		{
			InitializeComponent();
			DataContextHandler.DataContext = viewModel;
		}

		public CameraPermissionDialogViewModel ViewModel => (CameraPermissionDialogViewModel)DataContext;

		protected override void InitializeBindings()
		{
			ViewModel.CheckCameraPermissionAsync = CheckCameraPermissionAsync;
		}

		private async Task CheckCameraPermissionAsync()
		{
			try
			{
				var captureSettings = new global::Windows.Media.Capture.MediaCaptureInitializationSettings();
				captureSettings.StreamingCaptureMode = global::Windows.Media.Capture.StreamingCaptureMode.Video;

				using var capture = new global::Windows.Media.Capture.MediaCapture();
				await capture.InitializeAsync(captureSettings);
			}
			catch (UnauthorizedAccessException)
			{
				// When access is denied the dialog stays open; any other exception is not caught
				// here.
				return;
			}

			ViewModel.CloseCommand.Execute();
		}
	}
}
