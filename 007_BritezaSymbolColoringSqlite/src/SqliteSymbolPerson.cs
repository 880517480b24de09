/*
 * Maps one symbol-person row onto ISymbolPerson and stores its colors as a JSON string column.
 * Colors are converted on demand: reading SerializedColors serializes any assigned colors, and
 * reading Colors deserializes the stored string once and caches the result. Setting the string
 * discards the cached colors, so the next Colors read parses the new value.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using SQLite.Net.Attributes;
using Briteza.SymbolColoring.Interfaces;
using Briteza.SymbolColoring.Json;

namespace Briteza.SymbolColoring.Sqlite
{
    [Table("SymbolPerson")]
    class SqliteSymbolPerson : ISymbolPerson
    {
        static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions().AddSymbolColorConverters();

        #region Table Columns

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed, NotNull]
        public int SymbolId { get; set; }

        public string Identifier { get; set; }

        [NotNull]
        public bool IsPrimary { get; set; }

        public string SerializedColors
        {
            get => GetSerializedColors();
            set => SetSerializedColors(value);
        }

        public bool Primary => IsPrimary;

        string _serializeColors;
        IReadOnlyCollection<ISymbolPersonColors> _colors;

        #endregion

        #region Public Interface

        #region ISymbolPerson implementation

        [Ignore]
        public IReadOnlyCollection<ISymbolPersonColors> Colors
        {
            // The first read parses _serializeColors and caches the result, so later reads skip
            // parsing until SetSerializedColors clears the cache.
            get => _colors ?? (_colors = DeserializeColors());
            set => _colors = value;
        }

        #endregion

        #region Serialized colors access

        /// <summary>
        /// The object form wins when set, and an empty collection becomes an empty string, which
        /// GetPeopleForSymbol treats like a symbol without people. Without an object form, it
        /// returns the stored string, or an empty string when none is stored.
        /// </summary>
        public string GetSerializedColors()
        {
            if (_colors != null)
                return _colors.Count > 0
                    ? JsonSerializer.Serialize(_colors, SerializerOptions)
                    : "";

            return _serializeColors ?? "";
        }

        public void SetSerializedColors(string value)
        {
            _serializeColors = value;
            _colors = null;
        }

        #endregion

        #endregion

        #region Private methods

        /// <summary>
        /// Any parse failure yields an empty list instead of throwing, including on an empty
        /// string, which JsonSerializer rejects. A placeholder row therefore reports zero colors.
        /// </summary>
        IReadOnlyCollection<ISymbolPersonColors> DeserializeColors()
        {
            try
            {
                return JsonSerializer.Deserialize<List<SymbolPersonColors>>(_serializeColors ?? "", SerializerOptions);
            }
            catch (Exception)
            {
                return new List<SymbolPersonColors>();
            }
        }

        #endregion
    }
}
