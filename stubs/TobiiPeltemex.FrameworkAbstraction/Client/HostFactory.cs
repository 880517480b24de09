// Stand-in for the Framework Abstraction client SDK: base of the client's host factories.
using TobiiPeltemex.FrameworkAbstraction.Client.Interfaces;

namespace TobiiPeltemex.FrameworkAbstraction.Client
{
    public abstract class HostFactory
    {
        protected HostFactory(string applicationName, string clientPassword, ILazyEngineHost engines)
        {
            ApplicationName = applicationName;
            ClientPassword = clientPassword;
            Engines = engines;
        }

        protected string ApplicationName { get; }

        protected string ClientPassword { get; }

        protected ILazyEngineHost Engines { get; }
    }
}
