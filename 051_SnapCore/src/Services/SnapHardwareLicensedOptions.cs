/*
 * Records licensed hardware options as one bit each in a flags value, so several can be held at
 * once; for example, EyeTracker | Wlan is 5.
 */
using System;

namespace Snap.Core.Services
{
    /// <summary>
    /// The options licensed on the hardware.
    /// </summary>
    [Flags]
    public enum SnapHardwareLicensedOptions
    {
        None = 0,
        EyeTracker = 1,
        Bluetooth = 2,
        Wlan = 4,
        IR = 8,
        Locked = 16,
        Communicator4 = 32,
        Compass = 64,
        Metacom = 128,
        Communicator5 = 256,
        Snap = 512,
        Grid3 = 1024,
        Gateway = 2048,
        WordPower = 4096,
        PODD = 8192,
        Widgit = 16384,
        Welderia = 32768,
        Nuance = 65536,
        Talk = 131072,
        TheVoiceKeeper = 262144
    }
}
