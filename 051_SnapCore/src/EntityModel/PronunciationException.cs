using SQLite.Net.Attributes;
using PropertyChanged;
using Snap.Core.DataModel;
using Briteza.LanguageModel.Core;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Defines an exception to the normal pronunciation of a word.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class PronunciationException : IPersistable
    {
        #region Properties

        /// <summary>
        /// Gets the Id of the exception.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; private set; }

        /// <summary>
        /// Gets the target word of the exception.
        /// </summary>
        [Indexed("PronunciationExceptionID", 1, true)]
        public string TargetWord { get; private set; }

        /// <summary>
        /// Gets the voice on which to exclude this word.
        /// </summary>
        [Indexed("PronunciationExceptionID", 2, true)]
        public string VoiceName { get; private set; }

        /// <summary>
        /// gets the voice engine that this belongs to
        /// </summary>
        [Indexed("PronunciationExceptionID", 3, true)]
        public string EngineUid { get; private set; }

        /// <summary>
        /// Gets the os name that this exception belongs to
        /// </summary>
        [Indexed("PronunciationExceptionID", 4, true)]
        public string OsName { get; private set; }

        /// <summary>
        /// Gets the language of this exception.
        /// </summary>
        [Indexed("PronunciationExceptionID", 5, true)]
        public string Language { get; private set; }

        /// <summary>
        /// Gets the word to replace the target word with.
        /// </summary>
        public string ReplacementWord { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Save this instance.
        /// </summary>
        /// <returns>success</returns>
        public bool Save(bool bSaveChildren = true)
        {
            //on the device we can't save unless we have a connection owner.
            if (ConnectionOwner == null)
                return true;

            // Id 0 marks an unstored exception. Insert assigns the auto-increment Id, and later
            // saves update that row instead.
            if (Id == 0)
            {
                if (ConnectionOwner.Execute(db => db.Insert(this) == 0))
                    return false;
            }
            else if (ConnectionOwner.Execute(db => db.Update(this) == 0))
                return false;

            return true;
        }

        /// <summary>
        /// Remove this instance.
        /// </summary>
        /// <returns>success</returns>
        public bool Remove()
        {
            // An exception that was never stored counts as removed without touching the database.
            if (Id != 0 && ConnectionOwner.Execute(db => db.Delete(this) == 0))
                return false;

            // Resetting Id means a later Save inserts a new row rather than updating the deleted
            // one.
            Id = 0;
            return true;
        }

        /// <summary>
        /// Generate a new PronunciationException.
        /// </summary>
        /// <returns>The new PronunciationException instance.</returns>
        /// <param name="targetWord">Word to change the pronunciation of.</param>
        /// <param name="voiceName">The voice this belongs to.</param>
        /// <param name="engineUid">engine uid (unique identifier) that this belongs to</param>
        /// <param name="osName">Optional os name that this belongs to</param>
        /// <param name="language">Language of the pronunciation exception.</param>
        /// <param name="replacementWord">Word to replace the target word with.</param>
        public static PronunciationException Factory(string targetWord, string voiceName, string engineUid, string osName, string language, string replacementWord)
        {
            // The language is normalized before storing. The unique index over target word, voice,
            // engine, OS and language therefore compares normalized values, and a second row with
            // the same five values breaks that index. All properties have private setters, so this
            // factory is the only way to fill them outside of loading.
            return new PronunciationException() { TargetWord = targetWord, VoiceName = voiceName, EngineUid = engineUid, OsName = osName, Language = LanguageUtilities.ConformToDotNet(language), ReplacementWord = replacementWord };
        }
        #endregion

        #region IPersistable

        [Ignore]
        public IConnectionOwner<SQLite.Net.SQLiteConnection> ConnectionOwner { get; private set; }

        #endregion
        //the scope should only allow 100% trusted libraries to get at these methods
        public  void __InternalSetConnectionOwner(IConnectionOwner<SQLite.Net.SQLiteConnection> connectionOwner)
        {
            // Save skips all database work while this is null.
            ConnectionOwner = connectionOwner;
        }
    }
}
