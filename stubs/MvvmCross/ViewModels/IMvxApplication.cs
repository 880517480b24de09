// Replacement of MvvmCross written for this build from the program's calls.
using System.Threading.Tasks;
using MvvmCross.Plugin;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// The application object that MvxSetup creates: it loads its plugins and is then initialized,
    /// which is where it registers its services.
    /// </summary>
    public interface IMvxApplication : IMvxViewModelLocatorCollection
    {
        void LoadPlugins(IMvxPluginManager pluginManager);

        void Initialize();

        Task Startup();

        void Reset();
    }
}
