// Stand-in for the GraphicsDeviceLostHelper component: why a watched device was lost.
namespace GraphicsDeviceLostHelper
{
    public sealed class DeviceLostEventArgs
    {
        internal DeviceLostEventArgs(int hReason)
        {
            HReason = hReason;
        }

        /// <summary>
        /// The HRESULT the device was removed with.
        /// </summary>
        public int HReason { get; }
    }
}
