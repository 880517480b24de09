namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// Starts other applications and opens web addresses for a project's actions.
    /// </summary>
    public interface ILauncherService
    {
        void LaunchApplication(string name, string arguments);
        void LaunchUrl(string url);
    }
}
