// Replacement for PInvoke.User32 (not served): the ShowWindow commands.
namespace PInvoke
{
    public static partial class User32
    {
        public enum WindowShowStyle : uint
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_RESTORE = 9
        }
    }
}
