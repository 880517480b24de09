// Win2D stand-in (renderer not rebuilt): a graphics device with no GPU behind it; it is lost
// only when told so.
using System;
using Windows.Foundation;
using Windows.Graphics.DirectX.Direct3D11;

namespace Microsoft.Graphics.Canvas
{
    public sealed class CanvasDevice : ICanvasResourceCreator, IDirect3DDevice
    {
        private static CanvasDevice _sharedDevice;

        public CanvasDevice()
            : this(false)
        {
        }

        /// <summary>
        /// There is no hardware renderer to choose against, so the flag changes nothing.
        /// </summary>
        public CanvasDevice(bool forceSoftwareRenderer)
        {
        }

        public CanvasDevice Device => this;

        public event TypedEventHandler<CanvasDevice, object> DeviceLost;

        public static CanvasDevice GetSharedDevice()
        {
            return _sharedDevice ??= new CanvasDevice();
        }

        /// <summary>
        /// False: no device error code means a lost device here.
        /// </summary>
        public bool IsDeviceLost(int hresult)
        {
            return false;
        }

        public void RaiseDeviceLost()
        {
            DeviceLost?.Invoke(this, null);
        }

        public void Trim()
        {
        }

        public void Dispose()
        {
            if (ReferenceEquals(_sharedDevice, this))
            {
                _sharedDevice = null;
            }
        }
    }
}
