namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// Holds the service the host set up to say which project actions it supports, for the engine
    /// code that has no other way to reach it. Null until the host sets one.
    /// </summary>
    public static class SupportedActionService
    {
        public static ISupportedActionService Instance { get; private set; }

        public static void SetInstance(ISupportedActionService instance)
        {
            Instance = instance;
        }
    }
}
