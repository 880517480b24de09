/*
 * Stores a mapping from one SymbolColor to another, keyed by an indexed Identifier, as a SQLite
 * row. The mapping is kept in the database as two JSON arrays: one holds the source colors and the
 * other the target colors, paired by position. When a row is loaded, the column setters store the
 * raw strings and drop any cached dictionary. Colors then rebuilds the dictionary from both
 * strings on first access. Once a dictionary is present, the column getters serialize it again, so
 * in-memory edits reach the database on Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Snap.Core.DataModel;
using Snap.Core.Services;
using SQLite.Net;
using Briteza.SymbolColoring;
using Briteza.SymbolColoring.Json;

namespace Snap.Core.EntityModel
{
    public class SymbolColorData : IColorReplacementInfo, IEquatable<IColorReplacementInfo>
    {
        [SQLite.Net.Attributes.PrimaryKey]
        [SQLite.Net.Attributes.AutoIncrement]
        public int Id { get; private set; }

        public string SerializedFromColors
        {
            get { return GetSerializedFromColors(); }
            set { SetSerializedFromColors(value); }
        }

        public string SerializedToColors
        {
            get { return GetSerializedToColors(); }
            set { SetSerializedToColors(value); }
        }

        [SQLite.Net.Attributes.Indexed]
        public string Identifier { get; private set; }

        /// <summary>
        /// Returns null without querying when there is no connection owner or the id is not
        /// positive, since auto-increment ids start above zero.
        /// </summary>
        public static SymbolColorData TryFind(IConnectionOwner<SQLiteConnection> connectionOwner, int id)
        {
            if (null == connectionOwner || id <= 0) return null;
            return connectionOwner.Execute(db => db.Find<SymbolColorData>(id));
        }

        /// <summary>
        /// An Id of 0 means the row was never stored, so it is inserted; otherwise it is updated.
        /// Zero affected rows reports failure. A null owner counts as success and writes nothing.
        /// </summary>
        public bool Save(IConnectionOwner<SQLiteConnection> connectionOwner)
        {
            if (null == connectionOwner) return true;

            if (this.Id == 0)
            {
                if (connectionOwner.Execute(db => db.Insert(this) == 0))
                    return false;
            }
            else
            {
                if (connectionOwner.Execute(db => db.Update(this) == 0))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A successful delete resets Id to 0, so a later Save inserts a new row.
        /// </summary>
        public bool Remove(IConnectionOwner<SQLiteConnection> connectionOwner)
        {
            if (Id != 0)
            {
                if (connectionOwner.Execute(db => db.Delete(this) == 0))
                    return false;

                this.Id = 0;
            }

            return true;
        }

        public SymbolColorData()
        {
        }

        public SymbolColorData(string identifier, IReadOnlyDictionary<SymbolColor, SymbolColor> colors)
        {
            this.Identifier = identifier;
            this.Colors = colors ?? throw new ArgumentNullException(nameof(colors));
        }

        public SymbolColorData(string identifier, params (SymbolColor FromColor, SymbolColor toColor)[] colors)
        {
            this.Identifier = identifier;
            if (colors == null || colors.Length == 0) throw new ArgumentNullException(nameof(colors)); 
            var dictionary = new Dictionary<SymbolColor, SymbolColor>();
            foreach (var (fromColor, toColor) in colors)
            {
                // A repeated source color keeps its last target: (Red→Blue, Red→Green) yields
                // Red→Green.
                dictionary[fromColor] = toColor;
            }
            Colors = dictionary;
        }

        [SQLite.Net.Attributes.Ignore]
        public IReadOnlyDictionary<SymbolColor, SymbolColor> Colors
        {
            // The cache is filled lazily from the serialized columns and stays set until either
            // column setter clears it.
            get => _colors ?? (_colors = DeserializeColorDictionary());
            set => _colors = value;
        }

        public bool Equals(IColorReplacementInfo other)
        {
            if (!(other is SymbolColorData o))
                return false;
            if (!this.Identifier.Equals(o.Identifier, StringComparison.Ordinal))
                return false;
            if (this.Colors.Count != o.Colors.Count)
                return false;
            // Pairs are compared in enumeration order, so equal mappings built in a different
            // order can compare unequal.
            return this.Colors.SequenceEqual(o.Colors);
        }

        private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions().AddSymbolColorConverters();

        private string GetSerializedFromColors()
        {
            if (null != _colors)
            {
                return JsonSerializer.Serialize(_colors.Keys.ToList(), SerializerOptions);
            }

            return _serializedFromColors;
        }

        /// <summary>
        /// Clearing the cache makes the next Colors read rebuild from the new column text instead
        /// of returning a stale dictionary.
        /// </summary>
        private void SetSerializedFromColors(string value)
        {
            _serializedFromColors = value;
            _colors = null;
        }

        private string GetSerializedToColors()
        {
            if (null != _colors)
            {
                return JsonSerializer.Serialize(_colors.Values.ToList(), SerializerOptions);
            }

            return _serializedToColors;
        }

        private void SetSerializedToColors(string value)
        {
            _serializedToColors = value;
            _colors = null;
        }

        private IReadOnlyDictionary<SymbolColor, SymbolColor> DeserializeColorDictionary()
        {
            var fromColors = DeserializeColors(SerializedFromColors);
            var toColors = DeserializeColors(SerializedToColors);

            // Mismatched or empty lists give an empty mapping rather than a partial one. For
            // example, two source colors with three targets yields no pairs.
            if (fromColors.Count != toColors.Count || fromColors.Count == 0)
            {
                return new Dictionary<SymbolColor, SymbolColor>();
            }

            var output = new Dictionary<SymbolColor, SymbolColor>();

            for(int i = 0; i < fromColors.Count; i++)
            {
                // Index i of the source list maps to index i of the target list, mirroring how the
                // getters write Keys and Values.
                output[fromColors[i]] = toColors[i];
            }
            return output;
        }

        private IReadOnlyList<SymbolColor> DeserializeColors(string value)
        {
            try
            {
                // A null column is read as an empty JSON array, which yields an empty list.
                return JsonSerializer.Deserialize<List<SymbolColor>>(value ?? "[]", SerializerOptions);
            }
            catch (Exception)
            {
                // Malformed JSON is treated as no colors, which leads to an empty mapping instead
                // of an exception.
                return new List<SymbolColor>();
            }
        }

        private IReadOnlyDictionary<SymbolColor, SymbolColor> _colors;
        private string _serializedFromColors;
        private string _serializedToColors;
    }
}
