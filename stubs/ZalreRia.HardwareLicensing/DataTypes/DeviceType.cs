// Stand-in for the hardware licence service client (not served): the device types it reports.
namespace ZalreRia.HardwareLicensing.DataTypes
{
    /// <summary>
    /// Device type reported by the hardware licence service.
    /// </summary>
    public enum DeviceType
    {
        Unknown,
        Generic,
        Tdi1_2,
        Tdi1_5,
        Tdh1_0,
        Tdg1_0,
        Tdg1_3,
        Tdg1_5,
        Tdg1_6,
        Tm2,
        Indi7,
        Indi10,
        Tem1_2,
        TemTabletOnly,
        Tis1_2,
        Tis1_5
    }
}
