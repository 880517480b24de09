namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// Holds the translation service the host set up, for the engine code that has no other way
    /// to reach it. Null until the host sets one.
    /// </summary>
    public static class TranslationService
    {
        public static ITranslationService Instance { get; private set; }

        public static void SetInstance(ITranslationService instance)
        {
            Instance = instance;
        }
    }
}
