using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Snap.Core;
using Snap.Core.Services;

namespace Snap.Windows.WinUI.Common.EyeTracking
{
	/// <summary>
	/// Makes the one eye tracker wrapper of the program on first use and hands out that same
	/// instance afterwards.
	/// </summary>
	public sealed class WinUiEyeTrackingProvider : IEyeTrackingProvider
	{
		private readonly IUserService _userService;
		private readonly OpenUriHandler _openUriHandler;
		private readonly Window _window;
		private readonly DispatcherQueue _dispatcherQueue;
		private IEyeControlWrapper _eyeTracker;

		public WinUiEyeTrackingProvider(IUserService userService, OpenUriHandler openUriHandler, Window window,
			DispatcherQueue dispatcherQueue)
		{
			_userService = userService;
			_openUriHandler = openUriHandler;
			_window = window;
			_dispatcherQueue = dispatcherQueue;
		}

		public IEyeControlWrapper GetOrCreateEyeTracker()
		{
			return _eyeTracker ??= new WinUiEyeControlWrapper(_userService, _openUriHandler, _window, _dispatcherQueue);
		}
	}
}
