namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// Holds the font service the host set up, for the engine code that has no other way to reach
    /// it. Null until the host sets one.
    /// </summary>
    public static class CultureFontService
    {
        public static ICultureFontService Instance { get; private set; }

        public static void SetInstance(ICultureFontService instance)
        {
            Instance = instance;
        }
    }
}
