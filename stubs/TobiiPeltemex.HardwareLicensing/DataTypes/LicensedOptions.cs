// Stand-in for the hardware licence service client (not served): licensed options of the first service version.
using System;

namespace TobiiPeltemex.HardwareLicensing.DataTypes
{
    /// <summary>
    /// Options licensed on this device (first service version).
    /// </summary>
    [Flags]
    public enum LicensedOptions : uint
    {
        None = 0
    }
}
