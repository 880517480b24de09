/*
 * Forwards launch requests for applications and URLs unchanged to the launcher service given to
 * the constructor.
 */
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

using Briteza.Atlas.Interfaces;

namespace Briteza.Atlas.Internal.DataModel
{
    internal class BritezaAtlasLauncherService : ILauncherService
    {
        private readonly IBritezaAtlasLauncherService _launcherService;

        public BritezaAtlasLauncherService(IBritezaAtlasLauncherService launcherService)
        {
            _launcherService = launcherService;
        }

        public void LaunchApplication(string name, string arguments)
        {
            // Arguments pass through as given; nothing is parsed or checked here.
            _launcherService.LaunchApplication(name, arguments);
        }

        public void LaunchUrl(string url)
        {
            _launcherService.LaunchUrl(url);
        }
    }
}
