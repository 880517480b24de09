// Replacement for PInvoke.User32 (not served): the GetSystemMetrics indexes the program reads.
namespace PInvoke
{
    public static partial class User32
    {
        public enum SystemMetric
        {
            SM_CXSCREEN = 0,
            SM_CYSCREEN = 1,
            SM_XVIRTUALSCREEN = 76,
            SM_YVIRTUALSCREEN = 77,
            SM_CXVIRTUALSCREEN = 78,
            SM_CYVIRTUALSCREEN = 79
        }
    }
}
