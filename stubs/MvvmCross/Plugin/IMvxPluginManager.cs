// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.Plugin
{
    /// <summary>
    /// Handed to IMvxApplication.LoadPlugins; the program loads no plugins through it.
    /// </summary>
    public interface IMvxPluginManager
    {
    }
}
