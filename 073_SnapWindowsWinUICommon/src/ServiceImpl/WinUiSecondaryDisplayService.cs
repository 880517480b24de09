/*
 * Exposes a secondary display only when BritezaDeviceHelper reports a GibbonGaze device; on other
 * devices Display stays null. The check runs once in the constructor, and AvailabilityChanged
 * ignores all handlers, so availability never changes afterwards. The nested wrapper adapts the
 * synchronous display to the async interface by calling it directly on the caller's thread and
 * returning completed tasks.
 */
using System.Threading.Tasks;
using Snap.Core;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Briteza.SecondaryDisplay.GibbonGaze;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    /// <summary>
    /// Windows specific implementation of ISecondaryDisplayService.
    /// </summary>
    public class WinUiSecondaryDisplayService : ISecondaryDisplayService
    {
        /// <summary>
        /// Creates a new WinUiSecondaryDisplayService.
        /// </summary>
        public WinUiSecondaryDisplayService()
        {
            if (BritezaDeviceHelper.IsGibbonGazeDevice())
            {
                Display = new GibbonGazeSecondaryDisplayAsync();
            }
        }

        /// <inheritdoc />
        public ISnapSecondaryDisplayAsync Display { get; }

        /// <inheritdoc />
        public event SecondaryDisplayAvailabilityChanged AvailabilityChanged { add { } remove { } }

        /// <summary>
        /// Helper class to forward calls from a ISnapSecondaryDisplayAsync interface to
        /// a GibbonGazeSecondaryDisplay instance which is a synchronous implementation.
        /// </summary>
        private class GibbonGazeSecondaryDisplayAsync : ISnapSecondaryDisplayAsync
        {
            /// <summary>
            /// One display instance is created per wrapper and shared by all calls below.
            /// </summary>
            private readonly GibbonGazeSecondaryDisplay _gibbonGazeDisplay;

            /// <summary>
            /// Creates a new GibbonGazeSecondaryDisplayAsync.
            /// </summary>
            public GibbonGazeSecondaryDisplayAsync()
            {
                _gibbonGazeDisplay = new GibbonGazeSecondaryDisplay();
            }

            /// <inheritdoc />
            public Task<bool> IsPoweredAsync()
            {
                // Runs synchronously; because these methods are not async, an exception from the
                // display propagates from the call itself rather than through the returned task.
                return Task.FromResult(_gibbonGazeDisplay.IsPowered());
            }

            /// <inheritdoc />
            public Task ConnectAsync()
            {
                _gibbonGazeDisplay.Connect();
                return Task.CompletedTask;
            }

            /// <inheritdoc />
            public Task DisconnectAsync()
            {
                _gibbonGazeDisplay.Disconnect();
                return Task.CompletedTask;
            }

            /// <inheritdoc />
            public Task PowerOnAsync()
            {
                _gibbonGazeDisplay.PowerOn();
                return Task.CompletedTask;
            }

            /// <inheritdoc />
            public Task PowerOffAsync()
            {
                _gibbonGazeDisplay.PowerOff();
                return Task.CompletedTask;
            }

            /// <inheritdoc />
            public Task<Briteza.SecondaryDisplay.DisplayInfo> GetDisplayInfoAsync()
            {
                return Task.FromResult(_gibbonGazeDisplay.GetDisplayInfo());
            }

            /// <inheritdoc />
            public Task ClearAsync(float r = 0, float g = 0, float b = 0)
            {
                // Colour components default to zero when omitted and are passed through unchanged.
                _gibbonGazeDisplay.Clear(r, g, b);
                return Task.CompletedTask;
            }

            /// <inheritdoc />
            public Task<float> GetBrightnessAsync()
            {
                return Task.FromResult(_gibbonGazeDisplay.GetBrightness());
            }

            /// <inheritdoc />
            public Task SetBrightnessAsync(float brightness)
            {
                _gibbonGazeDisplay.SetBrightness(brightness);
                return Task.CompletedTask;
            }

            /// <inheritdoc />
            public Task SetImageAsync(System.IO.Stream img, int x, int y, int w, int h)
            {
                // The stream and rectangle are handed over as given, with no range check here.
                _gibbonGazeDisplay.SetImage(img, x, y, w, h);
                return Task.CompletedTask;
            }
        }
    }
}
