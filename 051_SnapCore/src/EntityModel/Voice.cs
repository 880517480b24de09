using System;
using PropertyChanged;
using SQLite.Net.Attributes;
using Snap.Core.DataModel;
using Briteza.Access;
using Briteza.Device;
using Briteza.Tts;
using Snap.Core.EntityModel.PronunciationExceptions;
using Snap.Core.EntityModel.PronunciationExceptions.Replacement;
using Snap.Core.Ioc;
using System.ComponentModel;


namespace Snap.Core.EntityModel
{
    /// <summary>
    /// The class represents the list of voices loaded on a device.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class Voice : IPersistable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Properties

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; private set; }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>The language.</value>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the access method.
        /// </summary>
        /// <value>The access method.</value>
        public AccessMethodType? AccessMethod { get; set; }

        /// <summary>
        /// Gets or sets the rate.
        /// </summary>
        /// <value>The rate.</value>
        public float? Rate { get; set; }

        /// <summary>
        /// Gets or sets the volume.
        /// </summary>
        /// <value>The volume.</value>
        public float? Volume { get; set; }

        /// <summary>
        /// Gets or sets the pitch
        /// </summary>
        /// <value>The pitch.</value>
        public float? Pitch { get; set; }

        /// <summary>
        /// Gets or sets the serialized version of the TtsVoiceInfo.
        /// </summary>
        /// <value>The voice info.</value>
        [DoNotNotify]
        public string SerializedVoiceInfo
        {
            // Returns the serialized form of the live Info object when one is held, otherwise the
            // stored string. Changes made through Info are therefore what the database column
            // receives.
            get { return GetSerializedVoiceInfo(); }
            set
            {
                // The comparison is ordinal and is made only against the stored string. That
                // string is null once Info has been assigned, so any non-null value is then
                // accepted.
                if (string.Equals(_serializedVoiceInfo, value, StringComparison.Ordinal))
                    return;

                // Drops the cached Info object so the next Info read deserializes this new string.
                SetSerializedVoiceInfo(value);
                // Info and PronunciationExceptions are both derived from this string, so their
                // listeners are told too. The property is marked DoNotNotify, so its own
                // notification is raised by hand here.
                OnPropertyChanged(nameof(Info));
                OnPropertyChanged(nameof(PronunciationExceptions));
                OnPropertyChanged(nameof(SerializedVoiceInfo));
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Creates a voice with the specified settings.
        /// </summary>
        /// <returns>A new Voice class.</returns>
        /// <param name="language">The language to use.</param>
        /// <param name="rate"> Rate of speech speed</param>
        /// <param name="volume"> Volume of speech</param>
        /// <param name="info">Tts voice info</param>
        /// <param name="accessMethod">User access method</param>
        public static Voice Factory(string language, float? rate, float? volume,
                                    TtsVoiceInfo info, AccessMethodType? accessMethod)
        {
            // Only Info is set here. The serialized string is produced from it when
            // SerializedVoiceInfo is read.
            Voice voice = new Voice
            {
                AccessMethod = accessMethod,
                Language = language,
                Rate = rate,
                Volume = volume,
                Info = info
            };

            return voice;
        }

        /// <summary>
        /// The Save method for Voice overrides the standard save.
        /// </summary>
        /// <returns>bool indicating success or failure of save.</returns>
        public bool Save(bool bSaveChildren = true)
        {
            //on the device we can't save unless we have a connection owner.
            if (ConnectionOwner == null)
                return true;

            // Id 0 means the voice has no row yet. The auto-increment insert assigns Id, so later
            // saves take the update branch.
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
            // A voice that was never stored has nothing to delete and still reports success.
            if (Id != 0 && ConnectionOwner.Execute(db => db.Delete(this) == 0))
                return false;

            // Clearing Id makes a later Save insert a fresh row.
            Id = 0;
            return true;
        }

        #endregion
        #region IPersistable

        [Ignore]
        public IConnectionOwner<SQLite.Net.SQLiteConnection> ConnectionOwner { get; private set; }
        #endregion

        //the scope should only allow 100% trusted libraries to get at these methods
        public void __InternalSetConnectionOwner(IConnectionOwner<SQLite.Net.SQLiteConnection> connectionOwner)
        {
            ConnectionOwner = connectionOwner;
        }
        public void __InternalSetPronunciationCollectionProvider(IPronunciationExceptionCollectionProvider pronunciationCollectionProvider)
        {
            _pronunciationCollectionProvider = pronunciationCollectionProvider;
        }

        /// <summary>
        /// This is not a column. It is rebuilt on every read from the provider, the current Info
        /// and the device's operating system name, and it is null while no provider has been set.
        /// </summary>
        [Ignore]
        public PronunciationExceptionCollection PronunciationExceptions
        {
            get
            {
                return
                    _pronunciationCollectionProvider?.GetPronunciationExceptionCollection(new PronunciationGroup(this.Info,
                        CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem.ToString()));
            }
        }

        /// <summary>
        /// Gets or sets the voice info.
        /// </summary>
        /// <value>The voice info.</value>
        [Ignore]
        public TtsVoiceInfo Info
        {
            get
            {
                // Deserializes the stored string once and caches the result until the string or
                // Info is replaced.
                return _voiceInfo ?? (_voiceInfo = DeserializeVoiceInfo());
            }
            set
            {
                if (Equals(_voiceInfo, value))
                    return;
                _voiceInfo = value;
                OnPropertyChanged(nameof(SerializedVoiceInfo));
                OnPropertyChanged(nameof(PronunciationExceptions));
                OnPropertyChanged(nameof(Info));
                // Clearing the stored string makes the getter serialize from the new object. The
                // handlers notified above already see the new value because the getter prefers
                // _voiceInfo.
                _serializedVoiceInfo = null;
            }
        }

        #region Private Methods

        private TtsVoiceInfo DeserializeVoiceInfo()
        {
            // A null or empty stored string yields a null Info rather than a deserialization
            // attempt.
            if (string.IsNullOrEmpty(_serializedVoiceInfo))
                return null;
            return SnapVoiceInfoSerializer.Deserialize(_serializedVoiceInfo);
        }

        private string GetSerializedVoiceInfo()
        {
            return _voiceInfo == null ?
                        _serializedVoiceInfo :
                        SnapVoiceInfoSerializer.Serialize(_voiceInfo);
        }

        private void SetSerializedVoiceInfo(string value)
        {
            _serializedVoiceInfo = value;
            _voiceInfo = null;
        }



        /// <summary>
        /// Create a pronunciation replacement context for processing text.
        /// </summary>
        /// <param name="origination">Origination.</param>
        public PronunciationReplacementContext CreatePronunciationReplacementContext(PronunciationReplacementOrigination origination)
        {
            // The context receives PronunciationExceptions as read now, which is null when no
            // provider has been set.
            return PronunciationReplacementContext.Factory(this.PronunciationExceptions, this.Info, origination);
        }
        #endregion
        #region Fields

        /// <summary>
        /// The name of the table that holds the voices.
        /// </summary>
        public static readonly string TableName = Common.TableColumn.Factory<Voice>(voice => voice.Id).TableName;

        private IPronunciationExceptionCollectionProvider _pronunciationCollectionProvider;
        private string _serializedVoiceInfo;
        private TtsVoiceInfo _voiceInfo;

        #endregion
    }
}
