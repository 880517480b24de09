/*
 * Immutable bundle of build settings: a server default override string, the app type, the build
 * date and the release phase, all set in the constructor and never changed afterwards.
 */
namespace Snap.Core.Services
{
    using System;

    public struct AppBuildProperties
    {
        public AppBuildProperties(string snapServerDefaultOverride, AppType appType, DateTime buildDate, ReleasePhase releasePhase)
        {
            SnapServerDefaultOverride = snapServerDefaultOverride;
            AppType = appType;
            BuildDate = buildDate;
            ReleasePhase = releasePhase;
        }

        public string SnapServerDefaultOverride { get; }
        public AppType AppType { get; }
        public DateTime BuildDate { get; }
        public ReleasePhase ReleasePhase { get; }
    }
}
