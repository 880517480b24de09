using System.Threading.Tasks;
using NotifyCollectionChangedEventArgs = System.Collections.Specialized.NotifyCollectionChangedEventArgs;
using NotifyCollectionChangedEventHandler = System.Collections.Specialized.NotifyCollectionChangedEventHandler;
using NotifyCollectionChangedAction = System.Collections.Specialized.NotifyCollectionChangedAction;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Tts;

using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Tts;

namespace Snap.Core.EntityModel.PronunciationExceptions
{
    /// <summary>
    /// A collection of pronunciation exceptions.
    /// </summary>
    public class PronunciationExceptionCollection : IPronunciationExceptionCollection, IEnumerable<PronunciationException>, System.Collections.Specialized.INotifyCollectionChanged
    {
        /// <summary>
        /// Keyed by the target word lowercased with ToLowerInvariant. The key comparer is
        /// case-sensitive, so every lookup must lowercase the same way first.
        /// </summary>
        private readonly IDictionary<string, PronunciationException> _exceptionsDictionary;
        /// <summary>
        /// Holds the same exceptions as the dictionary, sorted by _exceptionComparer so
        /// BinarySearch in Add and Remove finds correct positions.
        /// </summary>
        private readonly List<PronunciationException> _sortedExceptions;
        private static readonly TableColumn VoiceNameTblCol = TableColumn.Factory((PronunciationException pe) => pe.VoiceName);
        private static readonly TableColumn EngineUidTblCol = TableColumn.Factory((PronunciationException pe) => pe.EngineUid);
        private static readonly TableColumn OsNameTblCol = TableColumn.Factory((PronunciationException pe) => pe.OsName);
        private static readonly TableColumn LanguageTblCol = TableColumn.Factory((PronunciationException pe) => pe.Language);

        private readonly IComparer<PronunciationException> _exceptionComparer;

        /// <summary>
        /// Returns the group used to select the pronuncation exceptions.
        /// </summary>
        public PronunciationGroup Group { get; }

        /// <summary>
        /// Get the SQLite DB
        /// </summary>
        public IConnectionOwner<SQLiteConnection> ConnectionOwner { get; }

        /// <summary>
        /// Creates a new pronunciation exception collection.
        /// </summary>
        /// <param name="connectionOwner">A connection to the database.</param>
        /// <param name="group">The pronunciation group</param>
        /// <exception cref="System.InvalidOperationException">Attempt to create a PronunciationExceptionCollection without a database.</exception>
        public PronunciationExceptionCollection(IConnectionOwner<SQLiteConnection> connectionOwner, PronunciationGroup group)
        {
            if (connectionOwner == null)
            {
                throw new InvalidOperationException("Attempt to create a PronunciationExceptionCollection without a database.");
            }

            // Create a new table if one doesn't exist.
            if (!connectionOwner.Execute(db => db.GetTableInfo("PronunciationException")).Any())
            {
                connectionOwner.Execute(db => db.CreateTable<PronunciationException>());
            }


            ConnectionOwner = connectionOwner;

            var stringComparer = StringComparer.CurrentCulture;
            _exceptionsDictionary = new Dictionary<string, PronunciationException>(stringComparer);
            _sortedExceptions = new List<PronunciationException>();
            _exceptionComparer = new PronuncationExceptionComparer(stringComparer);
            Group = group;
            // Rows are selected by voice name, engine uid and OS name; Group.Language is not part
            // of the filter. When two rows differ only in the case of the target word, the first
            // one read is kept and the other is neither listed nor bound to the connection.
            foreach (PronunciationException pe in
                ConnectionOwner.Execute(
                    db => db.Table<PronunciationException>()
                        .Where(v => Group.Name == v.VoiceName && Group.EngineUid == v.EngineUid && Group.OsName == v.OsName)))
            {
                string lowerTargetWord = pe.TargetWord.ToLowerInvariant();
                if (!_exceptionsDictionary.ContainsKey(lowerTargetWord))
                {
                    _exceptionsDictionary.Add(lowerTargetWord, pe);
                    _sortedExceptions.Add(pe);
                    pe.__InternalSetConnectionOwner(ConnectionOwner);
                }
            }

            // Sorted once after loading; Add and Remove keep the order from then on.
            _sortedExceptions.Sort(_exceptionComparer);
        }

        /// <summary>
        /// Get the count of exceptions
        /// </summary>
        public int Count => _sortedExceptions.Count;

        /// <summary>
        /// Get the replacement for a target word, or the target word itself if there is no exception for it.
        /// </summary>
        /// <param name="targetWord"></param>
        /// <param name="replacement"></param>
        /// <returns></returns>
        public string GetReplacementWord(string targetWord, out bool replacement)
        {
            // targetWord must not be null. With no match, the word comes back in its original
            // casing and replacement is false.
            string targetLower = targetWord.ToLowerInvariant();

            if (_exceptionsDictionary.TryGetValue(targetLower, out PronunciationException exception))
            {
                replacement = true;
                return exception.ReplacementWord;
            }

            replacement = false;
            return targetWord;
        }

        /// <summary>
        /// Notifies consumers that items have been added to, removed from, or changed in the list.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Get the enumerator - implemented to support object and generic IEnumerable.
        /// </summary>
        IEnumerator<PronunciationException> IEnumerable<PronunciationException>.GetEnumerator() => _sortedExceptions.GetEnumerator();

        /// <summary>
        /// Get the enumerator.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator() => _sortedExceptions.GetEnumerator();

        /// <summary>
        /// Get a specific exception.
        /// </summary>
        public PronunciationException this[int index] => _sortedExceptions[index];

        /// <summary>
        /// Lists installed voices, fetched through ISnapSas, that have at least one stored
        /// exception for osName. A voice matched by several groups, for example rows stored with
        /// different languages, is added once per group.
        /// </summary>
        public static async Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesWithPronunciationExceptionsForOsAsync(
            IConnectionOwner<SQLiteConnection> connectionOwner, string osName)
        {
            var matchingVoices = new List<TtsVoiceInfo>();

            var installedVoices = await CoreIoc.Provider.Resolve<ISnapSas>()
                                               .GetInstalledVoicesAsync(false);

            // Retrieve all pronunciations that have been modified for specified osName
            List<PronunciationGroup> ttsGroups = connectionOwner.Execute(
                    db => db.Query<PronunciationGroup>(
                        $@"SELECT DISTINCT {EngineUidTblCol} AS EngineUid, {VoiceNameTblCol} AS Name, {OsNameTblCol} AS OsName, {LanguageTblCol} as Language FROM {VoiceNameTblCol.TableName} WHERE {OsNameTblCol} = ?", osName));

            // Get a list of voices that match the retrived pronunciations
            foreach (PronunciationGroup group in ttsGroups)
            {
                foreach (TtsVoiceInfo voice in installedVoices)
                {
                    if (group.IncludesVoice(voice))
                    {
                        matchingVoices.Add(voice);
                    }
                }
            }

            return matchingVoices;
        }

        /// <summary>
        /// Get a specific exception.
        /// </summary>
        public PronunciationException GetException(string targetWord)
        {
            // Returns null when there is no exception for the word in any casing.
            string targetLower = targetWord.ToLowerInvariant();

            if (!_exceptionsDictionary.TryGetValue(targetLower, out PronunciationException exception))
            {
                return null;
            }

            return exception;
        }

        /// <summary>
        /// Simplified method of GetReplacementWord, i.e. does not give easy access to the replacement flag.
        /// </summary>
        public string GetReplacementWord(string targetWord)
        {
            bool bDummy;
            return GetReplacementWord(targetWord, out bDummy);
        }

        /// <summary>
        /// Add an exception.
        /// </summary>
        /// <param name="targetWord">The target word (cannot be null or empty)</param>
        /// <param name="replacementWord">The replaement word</param>
        /// <returns>Returns the new exception if successful or null if it failed.</returns>
        public PronunciationException Add(string targetWord, string replacementWord)
        {
            // Returns null for a null or empty word or replacement, for a word already present in
            // any casing, or when Save fails.
            if (string.IsNullOrEmpty(targetWord) || string.IsNullOrEmpty(replacementWord))
                return null;

            string targetLower = targetWord.ToLowerInvariant();

            // Check that we don't alreay have an exception:
            if (_exceptionsDictionary.ContainsKey(targetLower))
                return null;

            // Create the exception and save it:
            var newException = PronunciationException.Factory(
                targetWord, Group.Name, Group.EngineUid, Group.OsName, Group.Language, replacementWord);

            newException.__InternalSetConnectionOwner(ConnectionOwner);

            // Saving comes before the in-memory insert, so a failed save leaves the list, the
            // dictionary and listeners untouched.
            if (!newException.Save(true))
            {
                return null;
            }

            // Need to add the new exception in the right place:
            // BinarySearch returns the bitwise complement of the insertion point when the item isn't found.
            int sortedIndex = ~_sortedExceptions.BinarySearch(newException, _exceptionComparer);
            // The index sent with the event is this insertion position in the sorted list.
            _sortedExceptions.Insert(sortedIndex, newException);
            _exceptionsDictionary.Add(targetLower, newException);

            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newException, sortedIndex));

            return newException;
        }

        /// <summary>
        /// Remove an exception.
        /// </summary>
        /// <param name="exceptionToRemove"></param>
        /// <returns>Returns true if the removal is successful (i.e. the exception was present); otherwise false.</returns>
        public bool Remove(PronunciationException exceptionToRemove)
        {
            // Matches by the lowercased target word, then finds the item in the sorted list with
            // the comparer.
            string targetLower = exceptionToRemove.TargetWord.ToLowerInvariant();
            if (!_exceptionsDictionary.Remove(targetLower))
            {
                return false;
            }

            // Binary search to find the existing element:
            int sortedIndex = _sortedExceptions.BinarySearch(exceptionToRemove, _exceptionComparer);
            _sortedExceptions.RemoveAt(sortedIndex);

            // The database row is deleted only after both in-memory structures have dropped the
            // item.
            exceptionToRemove.Remove();

            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, exceptionToRemove, sortedIndex));

            return true;
        }

        /// <summary>
        /// Import all the pronunciation exceptions from one voice to another.
        /// </summary>
        /// <param name="voiceInfo"></param>
        /// <returns>Returns whether at least one exception was imported.</returns>
        public bool ImportPronunciationExceptionsFromVoice(TtsVoiceInfo voiceInfo)
        {
            if (voiceInfo == null)
                return false;

            // Rows are taken by the source voice's name and engine uid under this collection's
            // OsName, and each one is added to this collection's group.
            var query = ConnectionOwner.Execute(
                db => db.Table<PronunciationException>()
                        .Where(v => v.VoiceName == voiceInfo.DisplayName &&
                                    voiceInfo.EngineUid == v.EngineUid &&
                                    Group.OsName == v.OsName));

            // Counts rows read, not rows Add accepted. Words already present, or whose save fails,
            // still make the result true.
            int numberImported = 0;
            foreach (PronunciationException exception in query)
            {
                Add(exception.TargetWord, exception.ReplacementWord);
                numberImported++;
            }

            return numberImported > 0;
        }

        /// <summary>
        /// Orders by TargetWord as stored, using the culture comparer supplied by the collection.
        /// </summary>
        private class PronuncationExceptionComparer : IComparer<PronunciationException>
        {
            private readonly IComparer<string> _stringComparer;

            public PronuncationExceptionComparer(IComparer<string> stringComparer)
            {
                _stringComparer = stringComparer;
            }

            public int Compare(PronunciationException x, PronunciationException y)
            {
                return _stringComparer.Compare(x.TargetWord, y.TargetWord);
            }
        }
    }
}
