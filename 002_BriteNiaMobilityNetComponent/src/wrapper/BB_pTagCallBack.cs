using System;
using System.Runtime.InteropServices;

namespace BriteNia.MobilityNetComponent.wrapper
{
    /// <summary>
    /// Tag callback function.
    /// </summary>
    /// <param name="obj">The object registered with BABIL_PARM_PTR_TAGCALLOBJ</param>
    /// <param name="tagstr">The tag info</param>
    /// <returns>actualy not used</returns>
    [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
    public delegate int BB_pTagCallBack([In] IntPtr obj, [In] ref BABILE_TagStr tagstr);
}
