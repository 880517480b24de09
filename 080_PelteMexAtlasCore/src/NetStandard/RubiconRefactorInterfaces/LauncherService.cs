namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// Holds the launcher the host set up, for the engine code that has no other way to reach it.
    /// Null until the host sets one.
    /// </summary>
    public static class LauncherService
    {
        public static ILauncherService Instance { get; private set; }

        public static void SetInstance(ILauncherService instance)
        {
            Instance = instance;
        }
    }
}
