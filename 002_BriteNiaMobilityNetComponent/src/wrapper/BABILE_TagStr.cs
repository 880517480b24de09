using System;
using System.Runtime.InteropServices;

namespace BriteNia.MobilityNetComponent.wrapper
{
    /// <summary>
    /// Used by tag callback function of type BABILE_pTagCallBack.
    /// How does it works?
    /// For each tag (F tag [ P param_name param_value ]), if BABIL_PARM_ACTIVEMODULES is set to OTHERMODULE,
    /// then MOBILITY.NET calls this callback.
    /// So you can cast all param_name/param_value as you want then return.
    /// If you don't want to make any modification, you should set
    /// BABILE_TagStr.out_size = BABILE_TagStr.in_size
    /// BABILE_TagStr.out_newname = BABILE_TagStr.in_name
    /// BABILE_TagStr.out_newval = BABILE_TagStr.in_val
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct BABILE_TagStr
    {
        /// <summary>Original name size</summary>
        public uint in_size;
        /// <summary>Casted name size.</summary>
        public uint out_size;
        /// <summary>Original name</summary>
        public IntPtr in_name;
        /// <summary>Original value.</summary>
        public IntPtr in_val;
        /// <summary>Original name position.</summary>
        public uint in_position;

        /// <summary>Casted name pointer.</summary>
        public IntPtr out_newname;
        /// <summary>Casted value pointer.</summary>
        public IntPtr out_newval;
        /// <summary>Original tag length.</summary>
        public uint in_length;
    };
}
