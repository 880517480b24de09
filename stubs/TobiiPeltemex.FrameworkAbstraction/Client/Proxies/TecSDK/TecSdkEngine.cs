// Stand-in for the Framework Abstraction client SDK: the TecSDK engine; there is no tracker service to sign in to.
namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies.TecSDK
{
    public class TecSdkEngine
    {
        public bool IsInitialized { get; private set; }

        public void Initialize(string applicationName, string clientPassword)
        {
            IsInitialized = true;
        }
    }
}
