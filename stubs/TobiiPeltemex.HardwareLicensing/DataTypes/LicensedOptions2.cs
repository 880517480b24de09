// Stand-in for the hardware licence service client (not served): licensed options of the second service version.
using System;

namespace TobiiPeltemex.HardwareLicensing.DataTypes
{
    /// <summary>
    /// Options licensed on this device (second service version).
    /// </summary>
    [Flags]
    public enum LicensedOptions2 : uint
    {
        None = 0
    }
}
