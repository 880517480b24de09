/*
 * Turns a typed key string into the character to insert, according to the keyboard control state.
 * Shift upper-cases with the given culture's rules. Two optional maps then replace the character's
 * code point when Modifier1 or Modifier2 is set. The maps are turned once, in the constructor,
 * from string pairs into code point pairs.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Briteza.LanguageModel.Core.Impl {
    public class KeyboardKeyModifier : IKeyboardKeyModifier {
        private readonly CultureInfo _cultureInfo;
        private readonly IReadOnlyDictionary<int, int> _modifier1Map;
        private readonly IReadOnlyDictionary<int, int> _modifier2Map;

        public KeyboardKeyModifier(CultureInfo cultureInfo, IReadOnlyDictionary<string, string> modifier1Map = null, IReadOnlyDictionary<string, string> modifier2Map = null) {
            _cultureInfo = cultureInfo;
            if (modifier1Map != null) {
                _modifier1Map = ConvertMapToUtf32(modifier1Map);
            }

            if (modifier2Map != null) {
                _modifier2Map = ConvertMapToUtf32(modifier2Map);
            }
        }

        /// <summary>
        /// Empty or null input gives an empty string, and the None state returns the input
        /// unchanged. Any other state builds the result from the first code point of the input
        /// alone.
        /// </summary>
        public string ApplyModifiers(string s, KeyboardControlState controlState) {
            if (string.IsNullOrEmpty(s)) {
                return string.Empty;
            }

            if (controlState == KeyboardControlState.None) {
                return s;
            }

            // Upper-casing happens before the maps, so a shifted key is looked up by its uppercase
            // form.
            if (controlState.HasFlag(KeyboardControlState.Shift)) {
                s = _cultureInfo.TextInfo.ToUpper(s);
            }

            int mappedCharCode = 0;
            int charCode = char.ConvertToUtf32(s, 0);
            if (controlState.HasFlag(KeyboardControlState.Modifier1) && _modifier1Map != null && _modifier1Map.TryGetValue(charCode, out mappedCharCode)) {
                charCode = mappedCharCode;
            }

            // Modifier2 looks up the code point that Modifier1 may already have replaced, so with
            // both flags set the two maps chain.
            if (controlState.HasFlag(KeyboardControlState.Modifier2) && _modifier2Map != null && _modifier2Map.TryGetValue(charCode, out mappedCharCode)) {
                charCode = mappedCharCode;
            }

            return char.ConvertFromUtf32(charCode);
        }

        /// <summary>
        /// Only the first code point of each key and value is kept, and entries with an empty side
        /// are skipped. Two keys sharing a first code point make Add throw.
        /// </summary>
        private static IReadOnlyDictionary<int, int> ConvertMapToUtf32(IReadOnlyDictionary<string, string> map) {
            var modifier = new Dictionary<int, int>();
            foreach (KeyValuePair<string, string> kvp in map) {
                if (string.IsNullOrEmpty(kvp.Key) || string.IsNullOrEmpty(kvp.Value)) {
                    continue;
                }

                int key = char.ConvertToUtf32(kvp.Key, 0);
                int value = char.ConvertToUtf32(kvp.Value, 0);
                modifier.Add(key, value);
            }

            return modifier;
        }
    }
}
