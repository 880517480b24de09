#nullable enable
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using System;

namespace Snap.Core.EntityModel
{
    public static class GlobalSettingsExtensions
    {
        #region SnapServer

        /// <summary>
        /// Gets the snap server to use.
        /// - When power user mode is enabled and a server other than 'AppInfoOverride' is chosen, that server is used
        /// - Otherwise it is parsed from the 'SnapServerDefaultOverride' build property, falling back to New_Production
        /// </summary>
        /// <returns></returns>
        public static SnapServer GetCurrentSnapServer(this IGlobalSettings settings)
        {
            if (settings.PowerUser.IsEnabled && settings.PowerUser.CurrentServer.HasValue && settings.PowerUser.CurrentServer != SnapServer.AppInfoOverride)
            {
                return settings.PowerUser.CurrentServer.Value;
            }

            // Enum.TryParse also accepts numeric strings, including values the enum does not
            // define; null or empty fails and falls through to the warning.
            if (Enum.TryParse<SnapServer>(CoreIoc.Provider.Resolve<IApplicationInfo>().GetAppBuildProperties().SnapServerDefaultOverride, out var value))
            {
                return value;
            }
            
            CoreIoc.Provider.Resolve<ILogger<IGlobalSettings>>().LogWarning("Failed to parse Snap Server value from SnapServerDefaultOverride. Fallback to New_Production");
            return SnapServer.New_Production;
        }

        #endregion

        public static void AcceptEula(this IGlobalSettings settings)
        {
            // OR sets both flags and keeps any other flags, so repeated calls change nothing
            // further.
            settings.Breadcrumbs.Flags |= BreadcrumbFlags.EulaOk2021 | BreadcrumbFlags.EulaMsEmbeddedOk2026;
            ((IPersistable)settings).Save(true);
        }
    }
}
