// Replacement for PInvoke.User32 (not served): which monitor MonitorFromWindow falls back to.
namespace PInvoke
{
    public static partial class User32
    {
        public enum MonitorOptions : uint
        {
            MONITOR_DEFAULTTONULL = 0,
            MONITOR_DEFAULTTOPRIMARY = 1,
            MONITOR_DEFAULTTONEAREST = 2
        }
    }
}
