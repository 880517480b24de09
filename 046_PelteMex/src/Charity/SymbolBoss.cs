/*
 * Holds an ID-ordered list of Symbol objects and handles lookup, XML and binary persistence,
 * placeholder resolution and an optional label-to-symbol search index. Every load path reads into
 * SymbolList and then sorts it, and AddSymbol sorts after each insert, because GetSymbol's binary
 * search and HighestID both depend on that order. TagBoss keys are shared state: the key
 * dictionary is cleared before each load, and keys are written ahead of symbols in each save
 * format. SetSearchLabels must run before VerifyInflectionRoot can return true.
 * ResolvePlaceholders uses LocalSenseBoss to swap placeholder senses for real ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PelteMex.AtlasCore.NetStandard.Legacy;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;


namespace Charity
{
    using ATUtility;
    using PelteMex.Prediction;
    using AtlasCore.Refactor.RubiconRefactorInterfaces;

    public class SymbolBoss
    {
        /// <summary>
        /// IDs at or above this value count as custom; HighestCustomID is computed from it.
        /// </summary>
        public const int LowestCustomID = 10000000;

        public List<Symbol> SymbolList { get; set; }                    // Main symbol storage container
        public SenseBoss LocalSenseBoss { get; set; }                   // Sense Boss used for resolving placeholders
        public LemmaBoss LocalLemmaBoss { get; set; }                   // Lemma boss used for resolving placeholders

        /// <summary>
        /// None means no SearchDictionary is kept; SetSearchLabels never stores Default here.
        /// </summary>
        public DictionaryStyleEnum SearchDictionaryStyle { get; set; }

        public Dictionary<string, List<Symbol>> SearchDictionary { get; set; }  // Contains symbols matching labels from the searchable dictionary

        public bool AreSearchLabelsLowercase { get; set; }  // False if capital letters are contained in search label list

        public string SearchISOLanguageName { get; set; }

        /// <summary>
        /// ResolvePlaceholders resets this to false once it finishes its pass.
        /// </summary>
        public bool HasPlaceholders { get; set; }

        public int SymbolCount => SymbolList.Count;

        public bool HasSearchDictionary => SearchDictionary != null;


        /// <summary>
        /// Returns the ID of the last entry in the sorted list, or 0 when the list is empty.
        /// </summary>
        public int HighestID
        {
            get
            {
                if (SymbolCount == 0)
                    return 0;
                return SymbolList[SymbolCount - 1].ID;
            }
        }

        /// <summary>
        /// When no custom ID exists yet, this returns one below LowestCustomID. For example, a
        /// highest ID of 500 gives 9999999, so adding one yields 10000000.
        /// </summary>
        public int HighestCustomID
        {
            get
            {
                if (HighestID < LowestCustomID)
                    return 9999999;
                return HighestID;
            }
        }

        public SymbolBoss()
        {
            // Capacity is preallocated for 10000 symbols so large loads resize the list less
            // often; the binary loader resets capacity from the file's count.
            SymbolList = new List<Symbol>(10000);
            SearchDictionary = null;
            SearchDictionaryStyle = DictionaryStyleEnum.None;
        }

        /// <summary>
        /// Lets `foreach (Symbol s in this)` work, as SetSearchLabels does, without exposing the
        /// list itself.
        /// </summary>
        public IEnumerator<Symbol> GetEnumerator()
        {
            foreach (Symbol symbol in SymbolList)
            {
                yield return symbol;
            }
        }

        /// <summary>
        /// A throwaway Symbol carrying only the ID is the search probe. BinarySearch compares it
        /// with Symbol's default comparison, so SymbolList must already be sorted by that same
        /// ordering. A negative index means not found and gives null.
        /// </summary>
        public Symbol GetSymbol(int symbolID)
        {
            Symbol tempSymbol = new Symbol(symbolID);
            int index = SymbolList.BinarySearch(tempSymbol);
            if (index < 0)
            {
                return null;
            }
            return SymbolList[index];
        }

        public void AddSymbol(Symbol symbol)
        {
            SymbolList.Add(symbol);
            // Re-sorting after each add keeps GetSymbol and HighestID valid, at the cost of a full
            // sort per insert.
            SymbolList.Sort();
        }

        public void RemoveSymbol(Symbol symbol)
        {
            SymbolList.Remove(symbol);
        }

        /// <summary>
        /// Walks every symbol's senses and asks each sense to record the symbol, so each link
        /// exists in both directions. Symbols with null Senses are skipped.
        /// </summary>
        public void ReciprocateSymbolToSenseLinks()
        {
            foreach (Symbol symbol in SymbolList)
            {
                if (symbol.Senses != null)
                {
                    foreach (Sense sense in symbol.Senses)
                    {
                        sense.AddSymbol(symbol, noReciprocation: false);    // False means the Sense should link back to this Symbol
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when TagBoss references are turned off or the list is empty. Otherwise each
        /// symbol registers its references under the Symbol reference type.
        /// </summary>
        public void UpdateReferences()
        {
            if (!TagBoss.UseReferences)
                return;
            if (SymbolCount == 0)
                return;

            foreach (Symbol symbol in SymbolList)
            {
                symbol.AddReferences(TagReferenceType.Symbol);
            }
        }

        /// <summary>
        /// Rebuilds per-symbol search labels and, for styles other than None, an index from label
        /// to symbols. A null or empty language clears all labels and the index.
        /// </summary>
        public void SetSearchLabels(string isoLanguageName, bool makeLower, DictionaryStyleEnum dictionaryStyle)
        {
            AreSearchLabelsLowercase = makeLower;
            SearchISOLanguageName = isoLanguageName;

            // Default is treated as None, so no index is built for it.
            if (dictionaryStyle == DictionaryStyleEnum.Default)
                dictionaryStyle = DictionaryStyleEnum.None;

            SearchDictionaryStyle = dictionaryStyle;

            if (string.IsNullOrEmpty(isoLanguageName))
            {
                foreach (Symbol symbol in this)
                {
                    symbol.SearchLabels = null;
                }
                SearchDictionary = null;
                SearchDictionaryStyle = DictionaryStyleEnum.None;
                return;
            }

            foreach (Symbol symbol in this)
            {
                symbol.SetSearchLabels(isoLanguageName, makeLower);
            }

            if (dictionaryStyle != DictionaryStyleEnum.None)
            {
                List<Symbol> symbols;
                SearchDictionary = new Dictionary<string, List<Symbol>>();
                foreach (Symbol symbol in this)
                {
                    if (symbol.SearchLabels != null)
                    {
                        foreach (string label in symbol.SearchLabels)
                        {
                            string key = label;
                            // Keys are folded to lowercase only when the labels were kept in mixed
                            // case and this symbol has a capital. Labels that were already
                            // lowercased go in unchanged.
                            if (symbol.HasCapital && !AreSearchLabelsLowercase)
                                key = label.ToLower();    // Store lowercase version of label for faster comparisons during match process
                            if (!SearchDictionary.TryGetValue(key, out symbols))
                            {
                                symbols = new List<Symbol>();
                                SearchDictionary.Add(key, symbols);
                            }
                            symbols.Add(symbol);

                            // Word style also indexes the words inside a multi-entry label. If the
                            // parser splits a key into two entries and both are words, the symbol
                            // ends up listed under three keys. A symbol can appear more than once
                            // in one key's list.
                            if (dictionaryStyle == DictionaryStyleEnum.Word)
                            {
                                List<string> entries = Parser.Instance.GetEntryList(key, false);
                                if (entries != null && entries.Count > 1)
                                {
                                    foreach (string entry in entries)
                                    {
                                        if (Parser.Instance.IsWord(entry))
                                        {
                                            if (!SearchDictionary.TryGetValue(entry, out symbols))
                                            {
                                                symbols = new List<Symbol>();
                                                SearchDictionary.Add(entry, symbols);
                                            }
                                            symbols.Add(symbol);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                SearchDictionary = null;
            }
        }

        /// <summary>
        /// Returns true only when an index was built and the inflection's morphed word is one of
        /// its keys. The match is exact, so keys stored in lowercase only match lowercase input.
        /// </summary>
        public bool VerifyInflectionRoot(Inflection inflection)
        {
            if (SearchDictionaryStyle == DictionaryStyleEnum.None || SearchDictionary == null)
                return false;

            if (SearchDictionary.ContainsKey(inflection.MorphedWord))
                return true;

            return false;
        }

        /// <summary>
        /// Writes a Unicode-encoded, indented document with a Symbols root. TagBoss keys come
        /// first, when enabled, so the loader sees the Lookup elements before the symbols. When
        /// Token.SaveFlaggedOnly is set, only flagged symbols are written. The version argument is
        /// not written.
        /// </summary>
        public void SaveSymbolsToXML(string symbolPath, int version)
        {
            XmlWriterSettings xmlWriterSetting = new XmlWriterSettings();
            xmlWriterSetting.Indent = true;
            xmlWriterSetting.Encoding = System.Text.Encoding.Unicode;
            XmlWriter xmlWriter = XmlWriter.Create(symbolPath, xmlWriterSetting);
            xmlWriter.WriteStartElement("Symbols");
            if (TagBoss.UseKeysForXML)
                TagBoss.Instance.SaveKeysToXML(xmlWriter);
            foreach (Symbol symbol in SymbolList)
            {
                if (!Token.SaveFlaggedOnly || symbol.IsFlagged)
                    symbol.SaveToXML(xmlWriter);
            }
            xmlWriter.WriteEndElement();
            xmlWriter.Close();
        }

        public void LoadSymbols(string symbolFile, ILanguageFileProvider provider)
        {
            // The extension check ignores case, so ".XML" also loads as XML. Any other extension
            // is read as binary with no minimum version.
            string extension = Path.GetExtension(symbolFile).ToLower();
            if (extension == ".xml")
                LoadSymbolsFromXML(symbolFile, provider);
            else
                LoadSymbolsFromBinary(symbolFile, provider, 0);
        }

        /// <summary>
        /// Appends to the existing list rather than replacing it, and returns quietly if the
        /// provider reports no such file.
        /// </summary>
        public void LoadSymbolsFromXML(string symbolPath, ILanguageFileProvider provider)
        {
            if (!provider.Exists(symbolPath))
                return;

            TagBoss.Instance.ClearKeyDictionary();
            using (Stream stream = provider.OpenRead(symbolPath))
            {
                using (XmlTextReader xmlReader = new XmlTextReader(stream))
                {
                    // A null resolver stops the reader from fetching external DTDs or entities.
                    xmlReader.XmlResolver = null;
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            // Elements are handled in document order. Lookup elements go to
                            // TagBoss and Symbol elements become new list entries; all other
                            // elements are ignored.
                            switch (xmlReader.Name)
                            {
                                case "Symbol":
                                    SymbolList.Add(Symbol.LoadFromXML(xmlReader));
                                    break;

                                case "Lookup":
                                    TagBoss.Instance.LoadKeyFromXML(xmlReader);
                                    break;
                            }
                        }
                    }
                }
            }

            SymbolList.TrimExcess();
            SymbolList.Sort();

            UpdateReferences();
            
            // Sorting puts equal IDs next to each other, so one pass over neighbours finds
            // duplicates. Only the first duplicate is reported, and the check stops there.
            for (int i = 1; i < SymbolList.Count; i++)
            {
                if (SymbolList[i].ID == SymbolList[i - 1].ID)
                {
                    MessageBox.Show("Duplicate Symbol ID " + SymbolList[i].ID, "Charity", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            }
        }

        public void SaveSymbolsToBinary(string symbolPath, int version)
        {
            // File.Create overwrites any existing file at the path.
            FileStream stream = File.Create(symbolPath);
            BinaryWriter writer = new BinaryWriter(stream);
            SaveSymbolsToBinary(writer, version);
            writer.Close();
            stream.Close();
        }

        /// <summary>
        /// Binary layout: version as int32, symbol count as int32, a bool for whether keys follow,
        /// the optional TagBoss keys, then each symbol. LoadSymbolsFromBinary reads it back in this
        /// same order.
        /// </summary>
        public void SaveSymbolsToBinary(BinaryWriter bw, int version)
        {
            bw.Write(version);
            bw.Write(SymbolList.Count);
            bw.Write(TagBoss.UseKeysForBinary);
            if (TagBoss.UseKeysForBinary)
                TagBoss.Instance.SaveKeysToBinary(bw, version);
            foreach (Symbol symbol in SymbolList)
            {
                symbol.SaveToBinary(bw, version);
            }
        }

        /// <summary>
        /// Uses the same layout as SaveSymbolsToBinary but includes only flagged symbols. They are
        /// counted in a first pass because the count has to be written before any symbol.
        /// </summary>
        public void SaveFlaggedSymbolsToBinary(BinaryWriter bw, int version)
        {
            bw.Write(version);
            int flaggedCount = 0;
            foreach (Symbol symbol in SymbolList)
            {
                if (symbol.IsFlagged)
                    flaggedCount++;
            }
            bw.Write(flaggedCount);
            bw.Write(TagBoss.UseKeysForBinary);
            if (TagBoss.UseKeysForBinary)
                TagBoss.Instance.SaveKeysToBinary(bw, version);
            foreach(Symbol symbol in SymbolList)
            {
                if (symbol.IsFlagged)
                    symbol.SaveToBinary(bw, version);
            }
        }

        public void LoadSymbolsFromBinary(string symbolFile, ILanguageFileProvider provider, int minimumVersion)
        {
            using (Stream stream = provider.OpenRead(symbolFile))
            {
                using (BinaryReader binaryReader = new BinaryReader(stream))
                {
                    LoadSymbolsFromBinary(binaryReader, minimumVersion);
                }
            }
        }

        /// <summary>
        /// If the stored version is below minimumVersion, it reports this and returns. Only the
        /// version has been read at that point, and the list is unchanged.
        /// </summary>
        public void LoadSymbolsFromBinary(BinaryReader br, int minimumVersion)
        {
            int version = br.ReadInt32();
            if (version < minimumVersion)
            {
                MessageBox.Show("Symbol file version number below minimum", "Charity", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            int count = br.ReadInt32();
            bool usingKeys = br.ReadBoolean();
            TagBoss.Instance.ClearKeyDictionary();
            if (usingKeys)
                TagBoss.Instance.LoadKeysFromBinary(br, version);
            // Grows capacity to the existing count plus the file's count, because loaded symbols
            // are appended.
            SymbolList.Capacity = SymbolList.Count + count;
            for (int index = 0; index < count; ++index)
            {
                // Each symbol is created with ID 0 and gets its real ID from the stream before it
                // is added.
                Symbol symbol = new Symbol(0);
                symbol.LoadFromBinary(br, version);
                SymbolList.Add(symbol);
            }
            SymbolList.TrimExcess();
            SymbolList.Sort();
        }

        public void ExportSymbolsToXML(string symbolPath, List<Tag> tagInclusionList)
        {
        }

        /// <summary>
        /// Replaces each placeholder sense with the real Sense that LocalSenseBoss holds for the
        /// same ID. Senses that can't be found are dropped. With checkMarkedOnly set, only marked
        /// symbols are visited, and every visited symbol is unmarked.
        /// </summary>
        public void ResolvePlaceholders(bool checkMarkedOnly)
        {
            foreach (Symbol symbol in SymbolList)
            {
                if (checkMarkedOnly && !symbol.IsMarked)
                    continue;

                symbol.IsMarked = false;
                if (symbol.SenseCount > 0)
                {
                    int missingSenseCount = 0;
                    for (int i = 0; i < symbol.Senses.Length; i++)
                    {
                        if (symbol.Senses[i].IsPlaceholder)
                        {
                            // A lookup miss leaves null in the array slot; the count below records
                            // it for compaction.
                            symbol.Senses[i] = LocalSenseBoss.GetSense(symbol.Senses[i].ID);
                            if (symbol.Senses[i] == null)
                                missingSenseCount++;
                        }
                    }

                    // Nulls are removed afterwards so surviving senses keep their order. For
                    // example, [A, placeholder 7 (missing), B] becomes [A, B], and a symbol whose
                    // senses all went missing gets Senses = null.
                    if (missingSenseCount > 0)
                    {
                        List<Sense> senses = new List<Sense>(symbol.Senses);
                        while (senses.Remove(null)) { };    // Remove all null's from list
                        if (senses.Count == 0)
                            symbol.Senses = null;
                        else
                            symbol.Senses = senses.ToArray();
                    }
                }
            }
            HasPlaceholders = false;
        }

        /// <summary>
        /// Only the symbol list is emptied. SearchDictionary, the search settings and TagBoss keys
        /// are left as they are.
        /// </summary>
        public void Clear()
        {
            SymbolList.Clear();
        }


    }
}
