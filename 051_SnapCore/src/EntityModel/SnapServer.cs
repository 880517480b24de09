namespace Snap.Core.EntityModel
{
    /// <summary>
    /// The service environments the program can talk to. AppInfoOverride means the one named by the
    /// SnapServerDefaultOverride build property (see GlobalSettingsExtensions.GetCurrentSnapServer).
    /// </summary>
    public enum SnapServer
    {
        None,
        AppInfoOverride,
        New_Production,
        New_Staging,
        New_Test,
        New_Test2,
        Old_Production,
        Old_Staging,
        Old_Test,
        Old_Test2,
        Localhost
    }
}
