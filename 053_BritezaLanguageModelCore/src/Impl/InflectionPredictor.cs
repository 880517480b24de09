/*
 * Predicts inflection subclasses for the next word from the tagged tokens before it, using weights
 * stored in a read-only SQLite model database. Construction loads feature types, feature argument
 * ids and classes with their subclasses into dictionaries, and builds one feature getter per
 * feature type. A prediction pads and lowercases the context, runs every getter to get (type id,
 * args id) pairs, and sums each class's subclass weights over the matching rows of the weights
 * table. A class's top subclass is kept only when its summed weight reaches a threshold derived
 * from that class's stored accuracy. The subclasses of the class named "CLASS" give the names and
 * the order of the classes that are returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SQLite.Net;
using SQLite.Net.Interop;

namespace Briteza.LanguageModel.Core.Impl {
    public class InflectionPredictor : IInflectionPredictor {
        private class InflectionName : IPosSubclass {
            public string Name { get; set; }
            public string ClassName { get; set; }
        }

        /// <summary>
        /// Pair of database ids that selects one row of the weights table.
        /// </summary>
        private class FeatureIndex {
            public FeatureIndex(int featureTypeId, int featureArgsId) {
                FeatureTypeId = featureTypeId;
                FeatureArgsId = featureArgsId;
            }

            public int FeatureTypeId { get; }
            public int FeatureArgsId { get; }
        }

        private class TaggedToken : ITaggedToken, IToken {
            public TaggedToken(string word, string tag) {
                Text = word;
                Tag = tag;
            }

            public string Text { get; }
            public string Tag { get; }
        }

        /// <summary>
        /// Opened read-only in the constructor and used for the life of the object. All queries go
        /// through the raw SQLite API on its handle.
        /// </summary>
        private readonly SQLiteConnection _modelDb;
        /// <summary>
        /// Class name mapped to the set of its subclass names, filled by LoadClasses. Its key order
        /// sets the column order of the weights query.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _classes = new Dictionary<string, HashSet<string>>();
        private readonly List<Func<IReadOnlyList<ITaggedToken>, FeatureIndex>> _featureGetters = new List<Func<IReadOnlyList<ITaggedToken>, FeatureIndex>>();
        /// <summary>
        /// Six fixed tokens placed before the context, so offsets from -1 to -6 always land on a
        /// list entry, even when the context is empty.
        /// </summary>
        private readonly IReadOnlyList<ITaggedToken> _headPaddingTokens = new List<ITaggedToken> {
            new TaggedToken("W6W", "T6T"), new TaggedToken("W5W", "T5T"), new TaggedToken("W4W", "T4T"),
            new TaggedToken("W3W", "T3T"), new TaggedToken("W2W", "T2T"), new TaggedToken("W1W", "T1T")
        };
        private readonly Dictionary<string, int> _indexFromFeatureArgs = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _indexFromFeatureType = new Dictionary<string, int>();
        private readonly Dictionary<string, float> _predictionAccuracy = new Dictionary<string, float>();
        /// <summary>
        /// Keyed by subclass id across all classes, so one lookup serves every class's weights.
        /// </summary>
        private readonly Dictionary<int, string> _subclassNameFromIndex = new Dictionary<int, string>();

        public InflectionPredictor(string inflectionPredictorModelDbPath, ISQLitePlatform sqlitePlatform) {
            _modelDb = new SQLiteConnection(sqlitePlatform, inflectionPredictorModelDbPath, SQLiteOpenFlags.ReadOnly);

            // Getters are built here but call GetFeatureIndex only at prediction time, so loading
            // the args afterwards is fine.
            LoadFeatureTypes();
            LoadFeatureArgs();
            LoadClasses();
        }

        public IReadOnlyList<IPosSubclass> PredictInflection(IReadOnlyList<ITaggedToken> precedingContextTokens, out string bestClass) {
            IEnumerable<FeatureIndex> featureIndices = GetFeatures(precedingContextTokens);
            var classAccumulators = _classes.Keys
                                            .Select(className => new KeyValuePair<string, Dictionary<int, float>>(className, new Dictionary<int, float>()))
                                            .ToList();

            AccumulateWeights(featureIndices, classAccumulators);

            var classPredictions = new Dictionary<string, string>();
            List<string> predictedClasses = new List<string>();
            bestClass = "";
            foreach (KeyValuePair<string, Dictionary<int, float>> classAccumulator in classAccumulators) {
                string className = classAccumulator.Key;
                // Subclass ids sorted by summed weight, highest first. A class with no matching
                // weights is skipped.
                List<KeyValuePair<int, float>> predictedSubclassWeights = classAccumulator.Value.OrderByDescending(x => x.Value).ToList();
                if (predictedSubclassWeights.Count == 0) {
                    continue;
                }
                // For example, an accuracy of 0.8 gives (1 - 0.8) * 1.5 = 0.3, so the top subclass
                // must sum to at least 0.3. Higher accuracy lowers the bar. A class name missing
                // from the accuracy table throws here.
                float determinationThreshold = 1.0f - _predictionAccuracy[className];
                determinationThreshold *= 1.5f;
                float highestSubclassWeight = predictedSubclassWeights.First().Value;

                // The subclasses of "CLASS" are themselves class names. The whole ranked list is
                // kept whether or not the top one passes, but bestClass is set only when it does,
                // and otherwise stays "".
                if (className == "CLASS") {
                    predictedClasses = predictedSubclassWeights.Select(x => _subclassNameFromIndex[x.Key]).ToList();
                    if (highestSubclassWeight >= determinationThreshold) {
                        bestClass = predictedClasses.First();
                    }
                } else {
                    if (highestSubclassWeight >= determinationThreshold) {
                        classPredictions[className] = _subclassNameFromIndex[predictedSubclassWeights.First().Key];
                    }
                }
            }

            // Classes come out in the "CLASS" ranking order, and only those with a kept prediction
            // are included. When "CLASS" has no weights, the list is empty.
            return predictedClasses.Where(cn => classPredictions.ContainsKey(cn)).Select(cn => new InflectionName { ClassName = cn, Name = classPredictions[cn] }).ToList();
        }

        /// <summary>
        /// Returns null when either string is unknown to the model, and GetFeatures drops that
        /// feature.
        /// </summary>
        private FeatureIndex GetFeatureIndex(string featureType, string featureArgs) {
            if (!_indexFromFeatureType.TryGetValue(featureType, out int featureTypeIndex)) {
                return null;
            }

            if (!_indexFromFeatureArgs.TryGetValue(featureArgs, out int featureArgsIndex)) {
                return null;
            }

            return new FeatureIndex(featureTypeIndex, featureArgsIndex);
        }

        /// <summary>
        /// Serialized weights are an array of bytes that is divisible by five.
        /// For every five bytes, one byte is a subclass index and the other four
        /// bytes are a float of the weight for the subclass.
        /// </summary>
        private void AccumulateWeights(byte[] serializedWeights, Dictionary<int, float> accumulator) {
            // A blob whose length is not a multiple of five is ignored as a whole.
            if (serializedWeights.Length % 5 > 0) {
                return;
            }

            int i = 0;
            while (i < serializedWeights.Length) {
                byte subclassId = serializedWeights[i];
                i++;
                // Reads the four weight bytes in the byte order of the machine, through
                // BitConverter.
                float weight = BitConverter.ToSingle(serializedWeights, i);
                i += 4;
                // Sums the weights of a subclass id that repeats across features or within one
                // blob.
                if (accumulator.TryGetValue(subclassId, out float w)) {
                    w += weight;
                } else {
                    w = weight;
                }

                accumulator[subclassId] = w;
            }
        }

        private void AccumulateWeights(IEnumerable<FeatureIndex> featureIndices, IReadOnlyList<KeyValuePair<string, Dictionary<int, float>>> classAccumulators) {
            // Each class name becomes a double-quoted SQL identifier, with inner quotes doubled.
            // Column i of the result therefore belongs to classAccumulators[i].
            IEnumerable<string> classNames = classAccumulators.Select(kvp => "\"" + kvp.Key.Replace("\"", "\"\"") + "\"");
            string sql = $"SELECT {string.Join(", ", classNames)} from weights WHERE feature_type_id = ? AND feature_args_id = ?";
            IDbStatement stmt = _modelDb.Platform.SQLiteApi.Prepare2(_modelDb.Handle, sql);
            if (stmt != null) {
                // Enumerating featureIndices runs the lazy GetFeatures iterator here. A feature
                // with no weights row adds nothing.
                foreach (FeatureIndex featureIndex in featureIndices) {
                    _modelDb.Platform.SQLiteApi.BindInt(stmt, 1, featureIndex.FeatureTypeId);
                    _modelDb.Platform.SQLiteApi.BindInt(stmt, 2, featureIndex.FeatureArgsId);
                    if (_modelDb.Platform.SQLiteApi.Step(stmt) == Result.Row) {
                        for (int i = 0; i < classAccumulators.Count; i++) {
                            byte[] weights = _modelDb.Platform.SQLiteApi.ColumnByteArray(stmt, i);
                            AccumulateWeights(weights, classAccumulators[i].Value);
                        }
                    }
                    // Reset lets the same prepared statement be bound again for the next feature.
                    // Finalize below releases it once all features are done.
                    _modelDb.Platform.SQLiteApi.Reset(stmt);
                }
                _modelDb.Platform.SQLiteApi.Finalize(stmt);
            }
        }

        private IEnumerable<FeatureIndex> GetFeatures(IReadOnlyList<ITaggedToken> precedingContextTokens) {
            // Lowercases the text but keeps the tags, then puts the six padding tokens first, so
            // index Count - 1 is the last real token.
            var normalizedPaddedTokens = new List<ITaggedToken>(_headPaddingTokens.Concat(precedingContextTokens.Select(tt => new TaggedToken(tt.Text.ToLower(), tt.Tag))));

            foreach (Func<IReadOnlyList<ITaggedToken>, FeatureIndex> featureGetter in _featureGetters) {
                FeatureIndex featureIndex = featureGetter(normalizedPaddedTokens);
                if (featureIndex != null) {
                    yield return featureIndex;
                }
            }
        }

        /// <summary>
        /// Splits the type on whitespace into parts such as W-1 or T-2. Each part reads, at a
        /// negative offset from the end of the padded list, a token's text (W) or tag (T). The
        /// produced values are joined by spaces into the args string. For the type "W-1 T-2", a
        /// context ending in ("The", DT), ("cat", NN) gives "cat DT".
        /// </summary>
        private Func<IReadOnlyList<ITaggedToken>, FeatureIndex> CreateFeatureGetter(string featureType) {
            Func<IReadOnlyList<ITaggedToken>, string> emptyStringGetterDelegate = l => "";
            var featureArgGetters = new List<Func<IReadOnlyList<ITaggedToken>, string>>();
            foreach (string featureTypeName in featureType.Split(new char[0], StringSplitOptions.RemoveEmptyEntries)) {
                Func<IReadOnlyList<ITaggedToken>, string> getter = emptyStringGetterDelegate;
                // Parts that do not start with W or T, or whose two characters after the letter
                // are not a number, add an empty string to the args.
                if (featureTypeName[0] == 'W' || featureTypeName[0] == 'T') {
                    if (int.TryParse(featureTypeName.Substring(1, 2), out int i)) {
                        // Only negative offsets are used. A part with an offset of zero or more
                        // adds nothing to the args.
                        if (i >= 0) {
                            continue;
                        }
                        if (featureTypeName[0] == 'W') {
                            // i is captured by the lambda, so each getter keeps its own offset.
                            getter = paddedTokens => paddedTokens[paddedTokens.Count + i].Text;
                        } else {
                            Debug.Assert(featureTypeName[0] == 'T');
                            getter = paddedTokens => paddedTokens[paddedTokens.Count + i].Tag;
                        }
                    }
                }
                featureArgGetters.Add(getter);
            }
            return paddedTokens => {
                string featureArgs = string.Join(" ", featureArgGetters.Select(featureArgGetter => featureArgGetter(paddedTokens)));
                return GetFeatureIndex(featureType, featureArgs);
            };
        }

        private void LoadFeatureTypes() {
            IDbStatement stmt = _modelDb.Platform.SQLiteApi.Prepare2(_modelDb.Handle, "SELECT id, type FROM feature_types");
            if (stmt != null) {
                while (_modelDb.Platform.SQLiteApi.Step(stmt) == Result.Row) {
                    int id = _modelDb.Platform.SQLiteApi.ColumnInt(stmt, 0);
                    string featureType = _modelDb.Platform.SQLiteApi.ColumnText16(stmt, 1);
                    _indexFromFeatureType[featureType] = id;
                    _featureGetters.Add(CreateFeatureGetter(featureType));
                }
                _modelDb.Platform.SQLiteApi.Finalize(stmt);
            }
        }

        private void LoadFeatureArgs() {
            IDbStatement stmt = _modelDb.Platform.SQLiteApi.Prepare2(_modelDb.Handle, "SELECT id, args FROM feature_args");
            if (stmt != null) {
                while (_modelDb.Platform.SQLiteApi.Step(stmt) == Result.Row) {
                    int id = _modelDb.Platform.SQLiteApi.ColumnInt(stmt, 0);
                    // A NULL args value is stored under the empty string.
                    string featureArgs = _modelDb.Platform.SQLiteApi.ColumnText16(stmt, 1) ?? "";
                    _indexFromFeatureArgs[featureArgs] = id;
                }
                _modelDb.Platform.SQLiteApi.Finalize(stmt);
            }
        }

        private void LoadClasses() {
            IDbStatement stmt = _modelDb.Platform.SQLiteApi.Prepare2(_modelDb.Handle, "SELECT id, name, accuracy FROM classes");
            if (stmt != null) {
                while (_modelDb.Platform.SQLiteApi.Step(stmt) == Result.Row) {
                    int id = _modelDb.Platform.SQLiteApi.ColumnInt(stmt, 0);
                    string name = _modelDb.Platform.SQLiteApi.ColumnText16(stmt, 1);
                    double accuracy = _modelDb.Platform.SQLiteApi.ColumnDouble(stmt, 2);
                    // Loads the subclasses of this class by its id, and also fills
                    // _subclassNameFromIndex along the way.
                    _classes[name] = LoadSubclass(id);
                    _predictionAccuracy[name] = (float) accuracy;
                }
                _modelDb.Platform.SQLiteApi.Finalize(stmt);
            }
        }

        private HashSet<string> LoadSubclass(int classId) {
            var subclasses = new HashSet<string>();
            // Subclass ids are stored in one byte in the weight blobs, so only ids from 0 to 255
            // can be matched by a weight.
            IDbStatement stmt = _modelDb.Platform.SQLiteApi.Prepare2(_modelDb.Handle, "SELECT id, name FROM subclasses WHERE class_id = ?");
            if (stmt != null) {
                _modelDb.Platform.SQLiteApi.BindInt(stmt, 1, classId);
                while (_modelDb.Platform.SQLiteApi.Step(stmt) == Result.Row) {
                    int index = _modelDb.Platform.SQLiteApi.ColumnInt(stmt, 0);
                    string name = _modelDb.Platform.SQLiteApi.ColumnText16(stmt, 1);
                    _subclassNameFromIndex[index] = name;
                    subclasses.Add(name);
                }
                _modelDb.Platform.SQLiteApi.Finalize(stmt);
            }

            return subclasses;
        }
    }
}
