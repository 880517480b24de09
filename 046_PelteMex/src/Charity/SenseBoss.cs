/*
 * Holds a program's senses in one list ordered for binary search by ID, and links each sense to
 * the symbols and lexemes it uses. New senses take the next ID after the last one in the list,
 * while senses with their own ID are appended and the list is re-sorted. Removing or combining
 * senses also rewrites inbound Link tags in the other senses. Loading from XML or binary appends
 * to the list, then sorts it. Placeholder symbols and lexemes from loading are swapped for real
 * objects from LocalSymbolBoss and LocalLemmaBoss by ResolvePlaceholders, so both must be set
 * before it runs.
 */
using System.Text;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using AtlasCore.Refactor.RubiconRefactorInterfaces;

namespace Charity
{
    public class SenseBoss
    {
        #region Fields

        public static bool UseWriteSymbols = true;
        public static bool UseReadSymbols = true;
        public static bool UseWriteLexemes = true;
        public static bool UseReadLexemes = true;

        /// <summary>
        /// IDs at or above this value are treated as custom by HighestCustomID.
        /// </summary>
        public const int LowestCustomID = 10000000;

        #endregion

        #region Properties

        public List<Sense> SenseList { get; set; }
        public SymbolBoss LocalSymbolBoss { get; set; }
        public LemmaBoss LocalLemmaBoss { get; set; }

        public bool HasPlaceholders { get; set; }

        public int SenseCount => SenseList.Count;
        /// <summary>
        /// Takes the last element as the highest ID, which only holds while the list is kept sorted
        /// ascending by ID; an empty list yields 0.
        /// </summary>
        public int HighestID => SenseCount == 0 ? 0 : SenseList[SenseCount - 1].ID;
        /// <summary>
        /// Never returns less than LowestCustomID - 1: with a highest ID of 512 it returns 9999999,
        /// so adding one gives the first custom ID, 10000000.
        /// </summary>
        public int HighestCustomID => HighestID < LowestCustomID ? 9999999 : HighestID;

        #endregion

        #region Constructor

        public SenseBoss()
        {
            // Pre-sizes the list so a large load does not need to grow it repeatedly.
            SenseList = new List<Sense>(20000);
        }

        #endregion

        #region Methods

        /// <summary>
        /// A public GetEnumerator lets callers write foreach directly over a SenseBoss.
        /// </summary>
        public IEnumerator<Sense> GetEnumerator()
        {
            foreach (Sense Sense in SenseList)
            {
                yield return Sense;
            }
        }

        /// <summary>
        /// Builds a probe sense with the wanted ID and binary-searches for it, so the list must
        /// already be sorted; returns null when the ID is absent.
        /// </summary>
        public Sense GetSense(int senseID)
        {
            Sense Sense = new Sense(senseID);
            int index = SenseList.BinarySearch(Sense);
            if (index < 0)
                return null;
            return SenseList[index];
        }

        /// <summary>
        /// A negative ID means "assign one": the sense gets the last element's ID plus one (last ID
        /// 41 gives 42), or 1 in an empty list, and appending keeps the order. An explicit ID is
        /// appended and the whole list re-sorted.
        /// </summary>
        public void AddSense(Sense sense)
        {
            if (sense.ID < 0)
            {
                if (SenseCount == 0)
                    sense.ID = 1;
                else
                    sense.ID = SenseList[SenseList.Count - 1].ID + 1;

                SenseList.Add(sense);
            }
            else
            {
                SenseList.Add(sense);
                SenseList.Sort();
            }
        }

        /// <summary>
        /// Creates a new sense with a fresh ID and fills it from the model. The symbol array is a
        /// shallow clone, so both senses point at the same Symbol objects. Lexemes are not shared
        /// but fetched from LocalLemmaBoss by the model's lemma and POS, so LocalLemmaBoss must be
        /// set.
        /// </summary>
        public Sense AddSenseFromModel(Sense modelSense)
        {
            Sense Sense = AddSense();
            Sense.CopyFromToken(modelSense);

            if (modelSense.TagCount > 0)
                Sense.CopyTagsFromToken(modelSense);

            if (modelSense.Symbols != null)
            {
                Sense.Symbols = (Symbol[])modelSense.Symbols.Clone();

                if (Sense.SymbolCount > 0)
                    foreach (Symbol Symbol in Sense.Symbols)
                        Symbol.AddSense(Sense, false);
            }

            if (modelSense.LexemeCount > 0)
            {
                Sense.Lexemes = new Lexeme[modelSense.LexemeCount];
                Lexeme Lexeme;
                Lexeme modelLexeme;
                for (int i = 0; i < modelSense.LexemeCount; i++)
                {
                    modelLexeme = modelSense.Lexemes[i];
                    Lexeme = LocalLemmaBoss.AddLexeme(modelLexeme.Lemma, modelLexeme.ParentParteme.POS);
                    Lexeme.AddSense(Sense, false);
                    Sense.Lexemes[i] = Lexeme;
                }
            }

            return Sense;
        }

        /// <summary>
        /// Either list may be null; each symbol and lexeme is attached through the sense's own Add
        /// methods.
        /// </summary>
        public Sense AddSense(List<Symbol> symbolList, List<Lexeme> lexemeList)
        {
            Sense Sense = AddSense();
            if (symbolList != null)
                foreach (Symbol Symbol in symbolList)
                    Sense.AddSymbol(Symbol, true);

            if (lexemeList != null)
                foreach (Lexeme Lexeme in lexemeList)
                    Sense.AddLexeme(Lexeme, true);

            return Sense;
        }

        /// <summary>
        /// The probe ID of -1 always takes the negative branch, so the sense gets the next ID and
        /// is appended.
        /// </summary>
        public Sense AddSense()
        {
            Sense Sense = new Sense(-1);

            if (Sense.ID < 0)
            {
                if (SenseCount == 0)
                    Sense.ID = 1;
                else
                    Sense.ID = SenseList[SenseList.Count - 1].ID + 1;

                SenseList.Add(Sense);
            }

            return Sense;
        }

        public void RemoveSense(Sense sense)
        {
            SenseList.Remove(sense);
        }

        /// <summary>
        /// Removes the sense, isolates it and then fixes other senses' Link tags that still point
        /// at its ID. With a proxy, each such link is retargeted to the proxy's ID, unless that
        /// sense already holds an identical link to the proxy, in which case the old link is just
        /// dropped to avoid a duplicate. Without a proxy, the links are removed. A sense not found
        /// by the binary search is left untouched.
        /// </summary>
        public void RemoveSense(Sense sense, Sense proxySense)
        {
            int index = SenseList.BinarySearch(sense);

            if (index < 0)
                return;

            SenseList.RemoveAt(index);

            sense.Isolate(proxySense);

            TagClass TagClass = TagBoss.Instance.GetTagClass("Link");
            List<Tag> TagList;

            //These links need to be manually culled because they are one-way inbound and are not
            //caught by the isolate operation above

            foreach (Sense Sense in SenseList)
            {
                TagList = Sense.GetTagListFromTagClass(TagClass);
                foreach (Tag Tag in TagList)
                {
                    if (Tag.LinkID == sense.ID)
                    {
                        if (proxySense != null)
                        {
                            LinkTag NewTag = new LinkTag(Tag.TagCore, proxySense.ID, Tag.TagRelation);
                            if (Sense.GetTagFromExactTag(NewTag) != null)
                            {
                                Sense.RemoveExactTag(Tag);
                            }
                            else
                            {
                                Tag.LinkID = proxySense.ID;
                            }
                        }
                        else
                        {
                            Sense.RemoveExactTag(Tag);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After loading, senses list their symbols but the symbols may not list the senses back;
        /// this adds each sense to every symbol it names.
        /// </summary>
        public void ReciprocateSenseToSymbolLinks()
        {
            foreach (Sense Sense in SenseList)
                if (Sense.SymbolCount > 0)
                    foreach (Symbol Symbol in Sense.Symbols)
                        Symbol.AddSense(Sense, false);
        }

        /// <summary>
        /// Same back-linking as above, from each lexeme to the senses that list it.
        /// </summary>
        public void ReciprocateSenseToLexemeLinks()
        {
            foreach (Sense Sense in SenseList)
                if (Sense.LexemeCount > 0)
                    foreach (Lexeme Lexeme in Sense.Lexemes)
                        Lexeme.AddSense(Sense, false);
        }

        /// <summary>
        /// Does nothing when references are turned off globally or the list is empty.
        /// </summary>
        public void UpdateReferences()
        {
            if (!TagBoss.UseReferences)
                return;

            if (SenseCount == 0)
                return;

            foreach (Sense Sense in SenseList)
                Sense.AddReferences(TagReferenceType.Sense);
        }

        /// <summary>
        /// Merges every sense in the list into the first one and returns it. Null or empty input
        /// gives null, and a single sense is returned as is.
        /// </summary>
        public Sense CombineSenses(List<Sense> senseList)
        {
            if (senseList == null)
                return null;

            if (senseList.Count == 0)
                return null;

            if (senseList.Count < 2)
                return senseList[0];

            //First clear any references to the provided senses
            foreach (Sense Sense in senseList)
            {
                List<Tag> TagList = Sense.GetTagListFromTagClass(TagBoss.Instance.GetTagClass("Link"));

                foreach (Tag Tag in TagList)
                {
                    foreach (Sense s in senseList)
                    {
                        if (s.ID == Tag.LinkID)
                        {
                            Sense.RemoveLiteralTag(Tag);
                            break;
                        }
                    }
                }
            }

            Sense BaseSense = senseList[0];

            for (int x = 1; x < senseList.Count; x++)
            {
                Sense NextSense = senseList[x];

                //Copy symbols over (suppress literal array)
                if (NextSense.SymbolCount > 0)
                    foreach (Symbol Symbol in NextSense.Symbols)
                        BaseSense.AddSymbol(Symbol, true);

                //Copy lexemes over (suppress literal array)
                if (NextSense.LexemeCount > 0)
                    foreach (Lexeme Lexeme in new List<Lexeme>(NextSense.Lexemes))
                        if (!(BaseSense.HasParteme(Lexeme.ParentParteme)))
                        {
                            NextSense.RemoveLexemeReference(Lexeme);
                            // Clears the lexeme's own sense list before it is attached to the
                            // base.
                            Lexeme.Senses = null;
                            BaseSense.AddLexeme(Lexeme, true);
                        }

                // Labels travel as one tab-joined string; Label-class tags are skipped below so
                // they are not copied twice.
                string labels = NextSense.GetLabels("\t");
                BaseSense.AddLabels(labels);

                //Copy tags over
                if (NextSense.TagCount > 0)
                    foreach (Tag Tag in NextSense.Tags)
                        if (Tag.TagCore.TagClass != TagBoss.Instance.GetTagClass("Label"))
                            if (BaseSense.GetTagFromExactTag(Tag) == null)
                                BaseSense.AddTag(Tag);

                //Now remove reference on old sense
                RemoveSense(NextSense, BaseSense);
            }

            return BaseSense;
        }

        /// <summary>
        /// Writes a UTF-16, indented document with a Senses root. The key lookup table comes first,
        /// so a loader can read keys before any sense that uses them. With Token.SaveFlaggedOnly
        /// set, only flagged senses are written.
        /// </summary>
        public void SaveSensesToXML(string sensePath)
        {
            var Settings = new XmlWriterSettings();
            Settings.Indent = true;
            Settings.Encoding = Encoding.Unicode;

            XmlWriter XMLw = XmlWriter.Create(sensePath, Settings);

            XMLw.WriteStartElement("Senses");

            if (TagBoss.UseKeysForXML)
                TagBoss.Instance.SaveKeysToXML(XMLw);

            foreach (Sense Sense in SenseList)
                if (!(Token.SaveFlaggedOnly) || Sense.IsFlagged)
                    Sense.SaveToXML(XMLw);

            XMLw.WriteEndElement();

            XMLw.Close();
        }

        /// <summary>
        /// The extension check ignores case. Any non-.xml file is read as binary with no minimum
        /// version.
        /// </summary>
        public void LoadSenses(string senseName, ILanguageFileProvider provider)
        {
            if (Path.GetExtension(senseName).ToLower() == ".xml")
                LoadSensesFromXML(senseName, provider);
            else
                LoadSensesFromBinary(senseName, provider, 0);
        }

        /// <summary>
        /// Returns quietly when the provider has no such file. The key dictionary is cleared first,
        /// because Lookup elements in the file rebuild it.
        /// </summary>
        public void LoadSensesFromXML(string senseName, ILanguageFileProvider provider)
        {
            if (!(provider.Exists(senseName)))
                return;

            TagBoss.Instance.ClearKeyDictionary();

            using (Stream PrimaryStream = provider.OpenRead(senseName))
            using (XmlTextReader XMLr = new XmlTextReader(PrimaryStream))
            {
                // Stops the reader from resolving external resources such as DTDs referenced by
                // the file.
                XMLr.XmlResolver = null;

                while (XMLr.Read())
                {
                    if (XMLr.NodeType == XmlNodeType.Element)
                        switch (XMLr.Name)
                        {
                            case "Sense":
                                // Senses are appended to whatever the list already holds, not
                                // replacing it.
                                SenseList.Add(Sense.LoadFromXML(XMLr));
                                break;
                            case "Lookup":
                                TagBoss.Instance.LoadKeyFromXML(XMLr);
                                break;
                        }
                }
            }

            SenseList.TrimExcess();
            SenseList.Sort();

            UpdateReferences();

            // After sorting, equal IDs sit next to each other, so comparing neighbours finds a
            // duplicate. Only the first one is reported, and the list stays loaded.
            for (int i = 1; i < SenseList.Count; i++)
            {
                if (SenseList[i].ID == SenseList[i - 1].ID)
                {
                    MessageBox.Show("Duplicate Symbol ID " + SenseList[i].ID.ToString(), "Charity", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            }
        }

        public void SaveSensesToBinary(string sensePath, int version)
        {
            using (FileStream fs = File.Create(sensePath))
            using (BinaryWriter bw = new BinaryWriter(fs))
            {
                SaveSensesToBinary(bw, version);
            }
        }

        /// <summary>
        /// Binary layout: version (int), sense count (int), a flag telling whether a key table
        /// follows, the key table if so, then each sense record.
        /// </summary>
        public void SaveSensesToBinary(BinaryWriter bw, int version)
        {
            bw.Write(version);

            bw.Write(SenseList.Count);

            bw.Write(TagBoss.UseKeysForBinary);
            if (TagBoss.UseKeysForBinary)
                TagBoss.Instance.SaveKeysToBinary(bw, version);

            //--------------------------------------------------------

            foreach (Sense Sense in SenseList)
                Sense.SaveToBinary(bw, version);
        }

        /// <summary>
        /// The count must come before the records, so flagged senses are counted in a first pass
        /// and written in a second.
        /// </summary>
        public void SaveFlaggedSensesToBinary(BinaryWriter bw, int version)
        {
            bw.Write(version);

            int FlaggedCount = 0;
            foreach (Sense Sense in SenseList)
                if (Sense.IsFlagged)
                    FlaggedCount++;

            bw.Write(FlaggedCount);

            bw.Write(TagBoss.UseKeysForBinary);
            if (TagBoss.UseKeysForBinary)
                TagBoss.Instance.SaveKeysToBinary(bw, version);

            //--------------------------------------------------------

            foreach (Sense Sense in SenseList)
                if (Sense.IsFlagged)
                    Sense.SaveToBinary(bw, version);
        }

        public void LoadSensesFromBinary(string sensePath, ILanguageFileProvider provider, int minimumVersion)
        {
            using (Stream PrimaryStream = provider.OpenRead(sensePath))
            using (BinaryReader br = new BinaryReader(PrimaryStream))
            {
                LoadSensesFromBinary(br, minimumVersion);
            }
        }

        /// <summary>
        /// Reads the layout written by SaveSensesToBinary. A version below the minimum shows a
        /// message and stops right after the version number, leaving the list unchanged.
        /// </summary>
        public void LoadSensesFromBinary(BinaryReader br, int minimumVersion)
        {
            int Version = br.ReadInt32();
            if (Version < minimumVersion)
            {
                MessageBox.Show("Symbol file version number below minimum", "Charity", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            int SenseCount = br.ReadInt32();

            bool UsingKeys = br.ReadBoolean();

            // Keys are cleared even when the file has none, so stale keys from an earlier load are
            // not kept.
            TagBoss.Instance.ClearKeyDictionary();
            if (UsingKeys)
                TagBoss.Instance.LoadKeysFromBinary(br, Version);

            // Grows capacity to fit the existing senses plus the incoming ones, because loading
            // appends.
            SenseList.Capacity = SenseList.Count + SenseCount;

            //--------------------------------------------------------

            Sense Sense;
            for (var i = 0; i < SenseCount; i++)
            {
                // The ID of 0 is only a starting value; LoadFromBinary fills in the real one.
                Sense = new Sense(0);
                Sense.LoadFromBinary(br, Version);
                SenseList.Add(Sense);
            }

            SenseList.TrimExcess();
            SenseList.Sort();
        }

        /// <summary>
        /// Merges data from an XML file into senses already in the list, matched by ID. Senses in
        /// the file with no matching ID are ignored, and with onlyMarkedTokens only marked targets
        /// are updated. This reads the path from disk directly rather than through a file provider.
        /// </summary>
        public void ImportSensesFromXML(string sensePath, List<Tag> tagExclusionList, List<Tag> tagInclusionList, bool onlyMarkedTokens)
        {
            if (!File.Exists(sensePath))
                return;

            Sense CompareSense;
            Sense SourceSense;

            XmlTextReader XMLr = new XmlTextReader(sensePath);
            XMLr.XmlResolver = null;

            while (XMLr.Read())
            {
                if (XMLr.NodeType == XmlNodeType.Element)
                    if (XMLr.Name == "Sense")
                    {
                        CompareSense = Sense.LoadFromXML(XMLr);
                        SourceSense = GetSense(CompareSense.ID);

                        if (SourceSense != null)
                            if (!onlyMarkedTokens || SourceSense.IsMarked)
                            {
                                SourceSense.ImportNewSenseInfo(CompareSense, tagExclusionList, tagInclusionList);
                            }
                    }
            }

            XMLr.Close();
        }

        /// <summary>
        /// Replaces each placeholder symbol and lexeme with the real object of the same ID. Lookups
        /// that fail leave nulls, which are then stripped. For example, symbols [A, placeholder 7
        /// (not found), placeholder 9 (found)] become [A, symbol 9]. An array left empty becomes
        /// null.
        /// </summary>
        public void ResolvePlaceholders(bool checkMarkedOnly)
        {
            foreach (Sense Sense in SenseList)
                if (!checkMarkedOnly || Sense.IsMarked)
                {
                    // The mark is cleared as each sense is processed, so a later marked-only pass
                    // skips it.
                    Sense.IsMarked = false;

                    //Check Symbols, convert placeholders to actual references

                    if (Sense.SymbolCount > 0)
                    {
                        var MissCount = 0;
                        for (var i = 0; i < Sense.Symbols.Length; i++)
                            if (Sense.Symbols[i].IsPlaceholder)
                            {
                                Sense.Symbols[i] = LocalSymbolBoss.GetSymbol(Sense.Symbols[i].ID);
                                if (Sense.Symbols[i] == null)
                                    MissCount++;
                            }

                        //Remove null references
                        if (MissCount > 0)
                        {
                            List<Symbol> nullList = new List<Symbol>(Sense.Symbols);
                            // Remove deletes one null per call, so the loop runs until none are
                            // left.
                            while (nullList.Remove(null))
                            { }
                            if (nullList.Count == 0)
                                Sense.Symbols = null;
                            else
                                Sense.Symbols = nullList.ToArray();
                        }
                    }

                    //Check Lexemes, convert placeholders to actual references

                    if (Sense.LexemeCount > 0)
                    {
                        int MissCount = 0;
                        for (int x = 0; x < Sense.Lexemes.Length; x++)
                            if (Sense.Lexemes[x].IsPlaceholder)
                            {
                                Sense.Lexemes[x] = LocalLemmaBoss.GetLexeme(Sense.Lexemes[x].ID);
                                if (Sense.Lexemes[x] == null)
                                    MissCount++;
                            }

                        if (MissCount > 0)
                        {
                            List<Lexeme> nullList = new List<Lexeme>(Sense.Lexemes);
                            while (nullList.Remove(null))
                            { }
                            if (nullList.Count == 0)
                                Sense.Lexemes = null;
                            else
                                Sense.Lexemes = nullList.ToArray();
                        }
                    }
                }

            // Set even in marked-only mode, when unmarked senses were not checked.
            HasPlaceholders = false;
        }

        public void Clear()
        {
            SenseList.Clear();
        }

        #endregion
    }
}
