// Replacement of MvvmCross written for this build from the program's calls.
using MvvmCross.IoC;

namespace MvvmCross
{
    /// <summary>
    /// Holds the container that MvxSetup.InitializeIoC creates, for the framework's own look-ups.
    /// </summary>
    public static class Mvx
    {
        /// <summary>
        /// Null until a setup has run InitializeIoC.
        /// </summary>
        public static IMvxIoCProvider IoCProvider { get; internal set; }
    }
}
