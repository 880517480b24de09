// Stand-in for the GraphicsDeviceLostHelper component: there is no GPU adapter to watch, so
// DeviceLost is never raised.
using Windows.Foundation;
using Windows.Graphics.DirectX.Direct3D11;

namespace GraphicsDeviceLostHelper
{
    public sealed class DeviceLostHelper
    {
        public event TypedEventHandler<DeviceLostHelper, DeviceLostEventArgs> DeviceLost
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Accepts the device; no adapter removal can be observed here.
        /// </summary>
        public void WatchDevice(IDirect3DDevice device)
        {
        }
    }
}
