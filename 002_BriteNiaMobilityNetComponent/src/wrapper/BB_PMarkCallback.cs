using System.Runtime.InteropServices;

namespace BriteNia.MobilityNetComponent.wrapper
{
    /// <summary>
    /// Mark callback. <br />
    /// Note: Do not synthesize directly from callback thread (e.g. BABILE_Process), but queue the info
    /// for synthesis on another thread.
    /// </summary>
    /// <param name="cb">CB structure containing call-back parameters</param>
    /// <returns>actualy not used</returns>
    [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
    public delegate int BB_pMarkCallback([In] ref BABILE_sEventCallBackStruct cb);
}
