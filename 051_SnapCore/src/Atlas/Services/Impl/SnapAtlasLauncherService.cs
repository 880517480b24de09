using System;
using Microsoft.Extensions.Logging;
using Briteza.Atlas.Interfaces;
using Snap.Core.Common;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;

namespace Snap.Core.Atlas.Services.Impl
{
    /// <summary>
    /// Starts the applications and web pages an activity asks for through the app's launcher, so
    /// its platform and closed-device checks apply.
    /// </summary>
    public sealed class SnapAtlasLauncherService : IBritezaAtlasLauncherService
    {
        readonly AppLauncherService _appLauncherService;
        readonly ILogger _logger;

        public SnapAtlasLauncherService(AppLauncherService appLauncherService, ILogger logger)
        {
            _appLauncherService = appLauncherService;
            _logger = logger;
        }

        /// <summary>
        /// name is the application's path or URI; one that is neither is not launched.
        /// </summary>
        public void LaunchApplication(string name, string arguments)
        {
            if (!Uri.TryCreate(name, UriKind.Absolute, out Uri appUri))
            {
                _logger.LogWarning($"Activity asked to launch '{name}', which is not an application path");
                return;
            }

            _appLauncherService.LaunchApp(new LaunchableCustomApplication(appUri, arguments)).FireAndForget(_logger);
        }

        public void LaunchUrl(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                _logger.LogWarning($"Activity asked to open '{url}', which is not a URL");
                return;
            }

            _appLauncherService.LaunchApp(uri).FireAndForget(_logger);
        }
    }
}
