using System.Collections.Generic;
using System.Globalization;

namespace Briteza.LanguageModel.Core
{
    public static partial class LanguageUtilities
    {
        public class LanguageStringComparer : IComparer<string>
        {
            /// <summary>
            /// This initializer is always overwritten by the constructor.
            /// </summary>
            private readonly CompareOptions _compareOptions = CompareOptions.None;

            private readonly CultureInfo _cultureInfo;

            /// <summary>
            /// Instantiate a new comparer with the given culture and CompareOptions. Defaults to
            /// CompareOptions.None, which is how we describe a "normal" compare operation.
            /// </summary>
            public LanguageStringComparer(CultureInfo cultureInfo, CompareOptions compareOptions = CompareOptions.None)
            {
                _cultureInfo = cultureInfo;
                _compareOptions = compareOptions;
            }

            public int Compare(string x, string y)
            {
                // Ordering follows the culture's CompareInfo rules, not ordinal code values; a
                // null culture throws here.
                return _cultureInfo.CompareInfo.Compare(x, y, _compareOptions);
            }
        }
    }
}
