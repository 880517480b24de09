using Snap.Core.DataModel;
using Snap.Core.EntityModel.PronunciationExceptions;
using Snap.Core.Ioc;
using Snap.Core.Tts;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Briteza.LanguageModel.Core;
using Briteza.Tts;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Voices are keyed by language, one per key. The entry under FallbackVoiceKey serves any
    /// language with no closer match. Every voice held here is bound to this collection's
    /// connection owner and pronunciation provider.
    /// </summary>
    public class VoiceCollection : IVoiceCollection
    {
        private readonly IConnectionOwner<SQLite.Net.SQLiteConnection> _dbConnectionOwner;
        private readonly Dictionary<string, Voice> _orderedVoices;
        private readonly IPronunciationExceptionCollectionProvider _pronunciationCollectionProvider;
        private static readonly string FallbackVoiceKey = "";

        private VoiceCollection(List<Voice> dbVoices, IConnectionOwner<SQLite.Net.SQLiteConnection> connectionOwner, IPronunciationExceptionCollectionProvider pronunciationCollectionProvider)
        {
            _dbConnectionOwner = connectionOwner;

            _pronunciationCollectionProvider = pronunciationCollectionProvider;

            _orderedVoices = new Dictionary<string, Voice>();
            ConnectionOwner = _dbConnectionOwner;
            foreach (Voice voice in dbVoices)
            {
                // A voice with no language is stored under FallbackVoiceKey. If several rows share
                // a language, the last one read replaces the earlier ones.
                string language = voice.Language ?? FallbackVoiceKey;
                // Binding happens here so every voice in the dictionary shares this collection's
                // owner and provider.
                voice.__InternalSetConnectionOwner(_dbConnectionOwner);
                voice.__InternalSetPronunciationCollectionProvider(_pronunciationCollectionProvider);
                _orderedVoices[language] = voice;
            }
        }

        public IConnectionOwner<SQLite.Net.SQLiteConnection> ConnectionOwner { get; }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// The new voice gets the pronunciation provider but no connection owner, and it is not
        /// added to the collection.
        /// </summary>
        public Voice FactoryEmptyVoice()
        {
            Voice v = new Voice();
            v.__InternalSetPronunciationCollectionProvider(_pronunciationCollectionProvider);
            return v;
        }

        IEnumerator<Voice> IEnumerable<Voice>.GetEnumerator() => _orderedVoices.Values.GetEnumerator();

        public System.Collections.IEnumerator GetEnumerator() => _orderedVoices.Values.GetEnumerator();

        public int Count => _orderedVoices.Count;

        /// <summary>
        /// Walks the dictionary values in enumeration order. Index 0 gives the first voice, and so
        /// does a negative index. An index at or past Count, or an empty collection, gives null.
        /// </summary>
        public Voice this[int index]
        {
            get
            {
                IEnumerator<Voice> e = (IEnumerator<Voice>)GetEnumerator();

                if (!e.MoveNext())
                    return null;
                for (int i = 0; i < index; i++)
                {
                    if (!e.MoveNext())
                        return null;
                }

                return e.Current;
            }
        }

        /// <summary>
        /// Lookup order is: exact key; then any voice with the same neutral language (another
        /// region of the same language); then the FallbackVoiceKey entry; finally a new generic
        /// voice that is not stored. It never returns null, and a null language is looked up as
        /// FallbackVoiceKey.
        /// </summary>
        public Voice this[string language]
        {
            get
            {
                if (language == null)
                    language = FallbackVoiceKey;

                if (_orderedVoices.TryGetValue(language, out Voice voice))
                    return voice;

                // See if we have one in the same language but with different country/region.
                string neutral = LanguageUtilities.GetNeutralLanguage(language);
                if (neutral != null)
                {
                    // With no match, FirstOrDefault yields a default pair whose Value is null, and
                    // the check below relies on that.
                    var lang = _orderedVoices.FirstOrDefault(v => neutral.Equals(LanguageUtilities.GetNeutralLanguage(v.Key), StringComparison.Ordinal)).Value;
                    if (lang != null)
                        return lang;
                }


                if (_orderedVoices.TryGetValue(FallbackVoiceKey, out voice))
                    return voice;

                return FactoryLanguageGenericVoice(language);
            }
        }

        /// <summary>
        /// Add new voice to the language.
        /// </summary>
        /// <param name="language">The normalised name of the language - see <see cref="Locale.Strings.Language{T}(int)"/></param>
        /// <param name="voice"></param>
        /// <returns></returns>
        public bool Add(string language, Voice voice)
        {
            // Returns false without overwriting when the language already has a voice. The
            // language must not be null, because Dictionary rejects null keys.
            if (_orderedVoices.TryGetValue(language, out Voice _))
                return false;

            voice.__InternalSetConnectionOwner(_dbConnectionOwner);
            voice.__InternalSetPronunciationCollectionProvider(_pronunciationCollectionProvider);
            // Language is assigned before Save so the stored row carries the same key the
            // dictionary uses. Listeners are told only after the save and the insert.
            voice.Language = language;
            voice.Save(true);

            _orderedVoices[language] = voice;

            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, voice));

            return true;
        }

        /// <summary>
        /// Remove the voice specificed by the language.
        /// </summary>
        /// <param name="language">The normalised name of the language - see <see cref="Locale.Strings.Language{T}(int)"/></param>
        /// <returns></returns>
        public bool Remove(string language)
        {
            if (!_orderedVoices.TryGetValue(language, out Voice voice))
                return false;

            // The voice's own Remove runs first, then the dictionary entry goes, then listeners
            // are told.
            voice.Remove();
            _orderedVoices.Remove(language);

            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, voice));

            return true;
        }

        /// <summary>
        /// Ensures the Voice table exists, runs queryFunc, and converts legacy language names
        /// before building the collection, so dictionary keys are already ISO codes.
        /// </summary>
        public static VoiceCollection Factory(IConnectionOwner<SQLite.Net.SQLiteConnection> connectionOwner, IPronunciationExceptionCollectionProvider pronunciationCollectionProvider, Func<SQLite.Net.SQLiteConnection, List<Voice>> queryFunc)
        {
            // Create the table if it doesn't exist.
            if (!connectionOwner.Execute(db => db.GetTableInfo("Voice")).Any())
            {
                connectionOwner.Execute(db => db.CreateTable<Voice>());
            }

            List<Voice> dbVoices = connectionOwner.Execute(queryFunc);
            FixupLanguagesToIso(dbVoices, connectionOwner);

            var voices = new VoiceCollection(dbVoices, connectionOwner, pronunciationCollectionProvider);

            return voices;
        }

        /// <summary>
        /// Creates a generic voice with the specified language.
        /// </summary>
        /// <param name="language">
        /// The ISO 639-1 language.
        /// </param>
        /// <returns>
        /// Returns a generic voice, that will be used as a default for the specified language if no voices were available.
        /// </returns>
        /// <remarks>
        /// To get the voice for the currently active locale, use the <see cref="Locale.Strings.Culture"/> property on any of the <see cref="Locale.Strings"/> classes.
        /// </remarks>
        public static Voice FactoryLanguageGenericVoice(string language = null)
        {
            // Info.Language falls back to the Locale.Strings culture name when language is null,
            // while Voice.Language stays null.
            var voiceInfo = new TtsVoiceInfo
            {
                EngineUid = "",
                DisplayName = "",
                Key = "",
                Language = language ?? Locale.Strings.Culture.Name,
                Age = VoiceAge.Adult,
                Gender = VoiceGender.Female,
                Quality = VoiceQuality.Premium,
                Version = ""
            };

            // No connection owner or provider is set, so this is a detached default rather than a
            // collection member.
            var voice = new Voice { Language = language, Info = voiceInfo };
            return voice;
        }

        /// <summary>
        /// Ensures that voice.Language contains an ISO 639-1 language code.
        /// Used to fix old voices that are uploaded to device with old system.language values (i.e. "NorwegianBokmal").
        /// </summary>
        /// <param name="voices">Voices to fix. Language is modified directly.</param>
        /// <param name="connectionOwner"></param>
        private static void FixupLanguagesToIso(IEnumerable<Voice> voices, IConnectionOwner<SQLite.Net.SQLiteConnection> connectionOwner)
        {
            if (voices == null)
                return;

            // Voices with a null or empty language are left alone. A voice is saved only when
            // ConformToIso changes its value, so unchanged rows cost no write.
            foreach (Voice voice in voices)
            {
                string language = voice.Language;
                if (string.IsNullOrEmpty(language))
                    continue;
                string isoLanguage = LanguageUtilities.ConformToIso(language);

                if (string.Equals(language, isoLanguage))
                    continue;

                voice.Language = isoLanguage;
                // This runs before the constructor binds the voices, so the owner is set here for
                // this Save.
                voice.__InternalSetConnectionOwner(connectionOwner);
                voice.Save(true);
            }
        }
    }
}
