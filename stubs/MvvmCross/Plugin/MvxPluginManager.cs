// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.Plugin
{
    /// <summary>
    /// The plugin manager MvxSetup hands to the application.
    /// </summary>
    internal sealed class MvxPluginManager : IMvxPluginManager
    {
    }
}
