// Replacement for PInvoke.User32 (not served): the Win32 WINDOWPLACEMENT struct.
using System.Runtime.InteropServices;

namespace PInvoke
{
    public static partial class User32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public WindowShowStyle showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT rcNormalPosition;
        }
    }
}
