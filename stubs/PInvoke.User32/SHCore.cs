// Replacement for PInvoke.SHCore (not served): the shcore.dll function the program calls.
using System;
using System.Runtime.InteropServices;

namespace PInvoke
{
    public static class SHCore
    {
        /// <summary>
        /// Gets the scale factor of a monitor; returns an HRESULT (0 on success).
        /// </summary>
        [DllImport("shcore.dll")]
        public static extern int GetScaleFactorForMonitor(IntPtr hMon, out DEVICE_SCALE_FACTOR pScale);
    }
}
