/*
 * Maps one replacement row, a per-symbol map from original to replacement colors, onto
 * ISymbolColorReplacement. The map is stored as two parallel JSON arrays, with keys in one column
 * and values in the other, both taken from the same dictionary. Reading Colors rebuilds the
 * dictionary by pairing the arrays by index and caches it, and setting either string clears that
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using SQLite.Net.Attributes;
using Briteza.SymbolColoring.Interfaces;
using Briteza.SymbolColoring.Json;

namespace Briteza.SymbolColoring.Sqlite
{
    [Table("SymbolReplacement")]
    class SqliteSymbolReplacement : ISymbolColorReplacement
    {
        static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions().AddSymbolColorConverters();

        #region Table Columns

        /// <summary>
        /// As the primary key, SymbolId allows at most one replacement row per symbol.
        /// </summary>
        [PrimaryKey]
        public int SymbolId { get; set; }

        public string SerializedFromColors
        {
            get => GetSerializedFromColors();
            set => SetSerializedFromColors(value);
        }

        public string SerializedToColors
        {
            get => GetSerializedToColors();
            set => SetSerializedToColors(value);
        }

        string _serializedFromColors;
        string _serializedToColors;
        IReadOnlyDictionary<SymbolColor, SymbolColor> _colors;

        #endregion

        public SqliteSymbolReplacement()
        {
        }

        /// <summary>
        /// A null map is rejected, but an empty map is accepted and later stored as two empty
        /// arrays.
        /// </summary>
        public SqliteSymbolReplacement(int symbolId, IReadOnlyDictionary<SymbolColor, SymbolColor> colors)
        {
            SymbolId = symbolId;
            Colors = colors ?? throw new ArgumentNullException(nameof(colors));
        }

        /// <summary>
        /// Null and empty tuple lists are both rejected. A repeated fromColor keeps its last
        /// toColor: (A,B),(A,C) maps A to C.
        /// </summary>
        public SqliteSymbolReplacement(int symbolId, params (SymbolColor fromColor, SymbolColor toColor)[] colors)
        {
            SymbolId = symbolId;
            if (colors == null || colors.Length == 0)
                throw new ArgumentNullException(nameof(colors));

            var colorDictionary = new Dictionary<SymbolColor, SymbolColor>();
            foreach (var (fromColor, toColor) in colors)
            {
                colorDictionary[fromColor] = toColor;
            }
            Colors = colorDictionary;
        }

        #region Color access

        [Ignore]
        public IReadOnlyDictionary<SymbolColor, SymbolColor> Colors
        {
            get => _colors ?? (_colors = DeserializeColorDictionary());
            set => _colors = value;
        }

        #endregion

        #region Serialized colors access

        /// <summary>
        /// For a Dictionary, Keys and Values enumerate in matching order, and
        /// DeserializeColorDictionary depends on that when it pairs the arrays by index.
        /// </summary>
        string GetSerializedFromColors()
        {
            return _colors != null
                ? JsonSerializer.Serialize(_colors.Keys.ToList(), SerializerOptions)
                : _serializedFromColors;
        }

        void SetSerializedFromColors(string value)
        {
            _serializedFromColors = value;
            _colors = null;
        }

        string GetSerializedToColors()
        {
            return _colors != null
                ? JsonSerializer.Serialize(_colors.Values.ToList(), SerializerOptions)
                : _serializedToColors;
        }

        void SetSerializedToColors(string value)
        {
            _serializedToColors = value;
            _colors = null;
        }

        #endregion

        #region Private methods
        
        /// <summary>
        /// Runs only while _colors is null, so the property getters return the stored strings
        /// rather than reserializing. Arrays of unequal length, or empty ones, give an empty map.
        /// For example, from [A,B] and to [C,D] give A→C and B→D, and a repeated key keeps its
        /// later value.
        /// </summary>
        IReadOnlyDictionary<SymbolColor, SymbolColor> DeserializeColorDictionary()
        {
            var fromColos = DeserializeColors(SerializedFromColors);
            var toColors = DeserializeColors(SerializedToColors);

            if (fromColos.Count != toColors.Count || fromColos.Count == 0)
                return new Dictionary<SymbolColor, SymbolColor>();

            var colorDictionary = new Dictionary<SymbolColor, SymbolColor>();

            for (int i = 0; i < fromColos.Count; i++)
            {
                colorDictionary[fromColos[i]] = toColors[i];
            }

            return colorDictionary;
        }

        /// <summary>
        /// Null or unparsable input becomes an empty list, which the caller turns into an empty
        /// map.
        /// </summary>
        IReadOnlyList<SymbolColor> DeserializeColors(string value)
        {
            try
            {
                return JsonSerializer.Deserialize<List<SymbolColor>>(value ?? "", SerializerOptions);
            }
            catch (Exception)
            {
                return new List<SymbolColor>();
            }
        }

        #endregion
    }
}
