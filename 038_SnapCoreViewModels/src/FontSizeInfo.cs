using Snap.Core.Locale;

namespace Snap.Core.ViewModels
{
    /// <summary>
    /// Represents a font size preset
    /// </summary>
    public class FontSizeInfo
    {
        // multipliers (locale-sensitive for display)
        public static readonly FontSizeInfo[] FontSizes = {
            new FontSizeInfo(0.5f, "Fifty_Percent"),
            new FontSizeInfo(0.75f, "SeventyFive_Percent"),
            new FontSizeInfo(1.0f, "OneHundred_Percent"),
            new FontSizeInfo(1.25f, "OneHundredTwentyFive_Percent"),
            new FontSizeInfo(1.5f, "OneHundredFifty_Percent"),
            new FontSizeInfo(1.75f, "OneHundredSeventyFive_Percent"),
            new FontSizeInfo(2f, "TwoHundred_Percent"),
            new FontSizeInfo(2.5f, "TwoHundredFifty_Percent"),
            new FontSizeInfo(3f, "ThreeHundred_Percent"),
            new FontSizeInfo(3.5f, "ThreeHundredFifty_Percent"),
            new FontSizeInfo(4f, "FourHundred_Percent"),
            new FontSizeInfo(4.5f, "FourHundredFifty_Percent"),
            new FontSizeInfo(5f, "FiveHundred_Percent")
        };

        private readonly string _nameKey;
        private readonly float _size;
        private string _name;

        public FontSizeInfo(float size, string nameKey)
        {
            _size = size;
            _nameKey = nameKey;

            // do this since initial construction is not on main thread
            Localize();
        }

        public float Size => _size;

        public string NameKey => _nameKey;

        public string Name => _name;

        private void InternalLocalize()
        {
            // The display name is looked up from the key on each call, so it follows the current
            // locale.
            _name = _nameKey.Localize();
        }

        /// <summary>
        /// Finds the font size info for the specified size.
        /// </summary>
        /// <param name="size">The font size.</param>
        /// <returns>
        /// The closest matching font size info.
        /// </returns>
        public static FontSizeInfo FindFontSizeInfo(float size)
        {
            // find the one which matches or is larger...if this is too small then use the largest available
            foreach (var fsi in FontSizes)
            {
                // Relies on FontSizes being in ascending order: the first entry at or above the
                // requested size is returned. 1.1 gives 1.25, 0.2 gives 0.5, and 1.0 matches
                // exactly.
                if (size <= fsi.Size)
                {
                    return fsi;
                }
            }

            // Anything above 5 is clamped to the largest preset, 5.
            return FontSizes[FontSizes.Length - 1];
        }

        public static void Localize()
        {
            // Each constructor calls this while the FontSizes array is still being built, so
            // FontSizes is null then and nothing is done. Name stays null until Localize is called
            // after initialisation.
            if (FontSizes == null)
            {
                return;
            }

            foreach (var fsi in FontSizes)
            {
                fsi.InternalLocalize();
            }
        }
    }
}
