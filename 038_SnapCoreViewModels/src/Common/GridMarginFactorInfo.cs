/*
 * Keeps a fixed table of margin factors with localized names and maps any factor to one table
 * entry.
 */
using System.Globalization;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Common
{
    public class GridMarginFactorInfo
    {
        /// <summary>
        /// Sorted from largest to smallest factor, which FindGridMarginFactorInfo relies on.
        /// </summary>
        public static readonly GridMarginFactorInfo[] GridMarginFactors =
        {
            new GridMarginFactorInfo(50f, "VeryCompactTitle"),
            new GridMarginFactorInfo(20f, "CompactTitle"),
            new GridMarginFactorInfo(12f, "MediumTitle"),
            new GridMarginFactorInfo(8f, "LooseTitle"),
            new GridMarginFactorInfo(5f, "VeryLooseTitle"),
        };

        private readonly float _factor;
        private readonly string _nameKey;
        private string _name;

        public GridMarginFactorInfo(float factor, string nameKey)
        {
            _factor = factor;
            _nameKey = nameKey;

            // While the array initializer is still running, GridMarginFactors is null, so this
            // returns early and Name stays null until Localize is called later.
            Localize();
        }

        public float Factor => _factor;

        public string NameKey => _nameKey;

        public string Name => _name;

        private void InternalLocalize()
        {
            _name = _nameKey.Localize((CultureInfo)null);
        }

        public static GridMarginFactorInfo FindGridMarginFactorInfo(float factor)
        {
            foreach (var info in GridMarginFactors)
            {
                // Returns the first entry at or below the input: 15 skips 50 and 20 and yields 12,
                // and 60 yields 50.
                if (factor >= info.Factor)
                    return info;
            }

            // Inputs below 5, such as 3, fall back to the last entry, 5.
            return GridMarginFactors[GridMarginFactors.Length - 1];
        }

        public static void Localize()
        {
            if (GridMarginFactors == null)
                return;

            foreach (var info in GridMarginFactors)
            {
                info.InternalLocalize();
            }
        }
    }
}
