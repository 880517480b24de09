using System;

namespace Snap.Core.Services
{
    /// <summary>
    /// What the platform tells of the installed program: name, identity, version, first run and
    /// build properties.
    /// </summary>
    public interface IApplicationInfo
    {
        string GetLocalizedApplicationName();

        string GetBundleIdentifier();

        Version GetVersion();

        /// <summary>
        /// True on the first run after installation.
        /// </summary>
        bool IsFirstRun();

        /// <summary>
        /// True on the first run after the version changed.
        /// </summary>
        bool IsFirstRunAfterUpdate();

        Uri GetLogo();

        string GetEan();

        AppBuildProperties GetAppBuildProperties();
    }
}
