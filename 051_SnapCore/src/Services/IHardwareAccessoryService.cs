using System;
using System.Collections.Generic;

namespace Snap.Core.Services
{
    /// <summary>
    /// The hardware accessories connected to the device (their serial numbers attach product
    /// tokens and royalties to the device).
    /// </summary>
    public interface IHardwareAccessoryService
    {
        IEnumerable<HardwareAccessoryInfo> ConnectedHardwareAccessories { get; }

        event Action<HardwareAccessoryInfo> HardwareAccessoryConnected;
    }
}
