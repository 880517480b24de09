namespace BriteNia.MobilityNetComponent.wrapper
{
    /// <summary>
    /// Parameter list to set and get from the MOBILITY.NET engine.
    /// </summary>
    public enum BABILE_Param
    {
        ///<summary>Indicates the pitch of the voice.</summary>
        BABIL_PARM_PITCH = 2,

        ///<summary>Indicates the speaking rate of the voice.</summary>
        BABIL_PARM_SPEED = 3,

        ///<summary>Format used for the waveform data.</summary>
        BABIL_PARM_WAVEFORMAT = 4,

        ///<summary>Sets the voice frequency (in Hertz).</summary>
        BABIL_PARM_VOICEFREQ = 5,

        ///<summary>Output file format. Actually only WAVE PCM format is supported. It's fixed at first initialization (because user provide the buffer directly).</summary>
        BABIL_PARM_FILEFORMAT = 6,

        /// <summary>
        /// The maximum number of words by sentence to synthesize at first.
        /// Words exceeded the limit (for each sentence) will be synthesized secondly.
        /// </summary>
        BABIL_PARM_MAXSENTENCE = 7,

        /// <summary>
        /// Notification window HWND. White wParam will be sent: 
        ///     - for each synthesized sample buffer
        ///     - on phoneme, word and breath group events.
        /// </summary>
        BABIL_PARM_NOTIFWND = 8,

        ///<summary>Sets the maximum pitch.</summary>
        BABIL_PARM_MAXPITCH = 9,
        
        ///<summary>Sets the minimum pitch.</summary>
        BABIL_PARM_MINPITCH = 10,

        ///<summary>Affects the volume of generated speech.</summary>
        BABIL_PARM_VOLUMERATIO = 11,

        /// <summary>
        /// If it's not set, MOBILITY.NET engine creates a separate
        /// thread to "play" the sound, diffusing silences during synthesis.
        /// If it's set (point to MOBILITY.NET engine object), user have to
        /// retreive (play) data in user thread. Such behavior is mandatory
        /// for real Time application (e.g: real time mobility algorithm).
        /// </summary>
        BABIL_PARM_CBINSTANCE = 12,

        ///<summary>Indicates how much time there should be a silence.</summary>
        BABIL_PARM_LEADINGSILENCE = 13,
        ///<summary>Indicates how much time there should be a silence.</summary>
        BABIL_PARM_MIDDLESILENCE = 14,
        ///<summary>Indicates how much time there should be a silence.</summary>
        BABIL_PARM_TRAILINGSILENCE = 15,

        ///<summary>Which audio device to output (not all device identifiers are supported by all OSes)</summary>
        BABIL_PARM_DEVICE = 16,

        /// <summary>
        /// Which messages can be sent "before" the synthesis of the current sentence
        /// is completed, in order for a message to be sent, the message bit must be set.
        /// </summary>
        BABIL_PARM_MSGMASK = 17,

        /// <summary>
        /// Absolute speaking rate value for unit selection speech. When used parameter BABIL_PARM_SPEED will not work. 
        /// 90 corresponds to the neutral setting of the speed and +/-10 are often perceived as audible differences. Useful values range from 60 to 300.
        /// </summary>
        BABIL_PARM_ABSSPEED = 18,

        ///  <summary>  Indicates which modules are activated </summary>
        BABIL_PARM_ACTIVEMODULES = 19,

        ///  <summary>  maximum sentence length (for each sentence), if allowed characters limit is exceeded the sentence in process is forced to be sent </summary>
        BABIL_PARM_SENTENCELENGTH = 20,

        ///<summary>Indicates how much time there should be a silence 1/4 </summary>
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
        BABIL_PARM_PAUSE1SILENCE = 21,
        ///<summary>Indicates how much time there should be a silence 2/4 </summary>
        BABIL_PARM_PAUSE2SILENCE = 22,
        ///<summary>Indicates how much time there should be a silence 3/4 </summary>
        BABIL_PARM_PAUSE3SILENCE = 23,
        ///<summary>Indicates how much time there should be a silence 4/4 </summary>
        BABIL_PARM_PAUSE4SILENCE = 24,
        ///<summary>Indicates how much time there should be a silence 5/4 </summary>
        BABIL_PARM_PAUSE5SILENCE = 25,

        ///  <summary>  limitation of speaking rate (del, LOS) </summary>
        BABIL_PARM_LOS_THRESHOLD = 26,

        ///  <summary>  limitation of speaking rate (del, LOS) </summary>
        BABIL_PARM_LOS_WORD_THRESHOLD = 27,

        ///  <summary>  limitation of F0 tilt on final stressed syllable in quest (del, QE) </summary>
        BABIL_PARM_MAXEXTF0 = 30,
        ///  <summary>  limitation of F0 tilt on final stressed syllable in quest (del, QE) </summary>
        BABIL_PARM_MAXINTF0 = 31,

        ///  <summary>  Duration ratio spelling vs voicing </summary>
        BABIL_PARM_WORDSPELLVOIRATIO = 32,
        ///  <summary>  Duration ratio consonant spelling vs consonant in a word </summary>
        BABIL_PARM_ACROSPELLCONRATIO = 33,

        /// <summary>Pronounciation object created with BABILE_CreateDctObject.
        /// If valid (not null), offers correction mecanism for synthesis.</summary>
        BABIL_PARM_PTR_DCTCALLOBJ = 37,
        /// <summary>Function to call for correction mechanism.</summary>
        BABIL_PARM_PTR_DCTCALLFCT = 38,

        /// <summary>Language identifier</summary>
        BABIL_PARM_LANGUAGECODE = 40,

        /// <summary>
        /// Punctuation behaviour. One of following value can be set:
        /// - BABIL_PARM_VAL_SPEAKONTEXT,
        /// - BABIL_PARM_VAL_SPEAKONWORD,
        /// - BABIL_PARM_VAL_SPEAKONCHAR,
        /// - BABIL_PARM_VAL_SPEAKONIWOR.
        /// </summary>
        BABIL_PARM_SPEAKON = 41,

        /// <summary>
        /// If BABIL_PARM_PTR_DCTCALLOBJ is valid and many user dictionaries are used;
        /// this parameter indicates the order to use the different dictionaries:
        /// TRUE means that built-in dictionary should take precedence (replacement could occur if resultant
        /// phonemes string number is in the 2-5 range).
        /// client own user dictionary (for abbreviations for example).
        /// FALSE means the contrary: client own user dictionary overrides built-in dictionary.
        /// </summary>
        BABIL_PARM_DCTORDER = 42,

        /// <summary>
        /// Callback function of type BABILE_pTagCallBack.
        /// </summary>
        BABIL_PARM_PTR_TAGCALLFCT = 45,

        /// <summary>
        /// A pointer of user object must be passed to this parameter and then be the first 
        /// parameter of the callback function that is set with BABIL_PARM_PTR_TAGCALLFCT.
        /// </summary>
        BABIL_PARM_PTR_TAGCALLOBJ = 46,

        /// <summary>
        /// A BABILE_pMarkCallback callback is expected and will be called (when a TTS event occurs)
        /// just before corresponding sample is played.
        /// </summary>
        BABIL_PARM_PTR_MARKCB = 48,

		/// <summary>
		/// Synchronisation messages and broadcasting mode.
		/// This wrapper add some notification windows messages.
		/// </summary>
        BABIL_PARM_SYNC = 63,

        #region MBR parameters

        /// <summary>Sets the bandwith (in Hz, between 3000 and 5000).</summary>
        BABIL_PARM_MBR_FREQ = 50,
        /// <summary>
        /// Parameter identifiers reach the native engine as plain numbers, so renumbering one would
        /// target a different engine parameter. The MBR group runs from 50 to 56 with no member at
        /// 51, and sits just below the SEL group that starts at 60.
        /// </summary>
        BABIL_PARM_MBR_PITCH = 52,
        /// <summary>
        /// This is the MBR member of a pair with BABIL_PARM_SEL_TIME at 66. The two are distinct
        /// identifiers, and setting one does not set the other.
        /// </summary>
        BABIL_PARM_MBR_TIME = 53,
        /// <summary>
        /// This is the last MBR identifier before BABIL_PARM_MBR_SYNC at 55, so a new MBR entry
        /// cannot take 55 or 56 without colliding.
        /// </summary>
        BABIL_PARM_MBR_SMOO = 54,

        /// <summary>Sets MBR behavior. Default is BABIL_PARM_SEL_VAL_MBR_SYNCONWORDS (to be compatible with old engines versions).</summary>
        BABIL_PARM_MBR_SYNC = 55,

        ///<summary>Sets the voice frequency for MBR (in Hertz).</summary>
        BABIL_PARM_MBR_VOICEFREQ = 56,
        #endregion

        #region SEL parameters (only the supported ones)

        /// <summary>
        /// Sets nb candidates preselected
        /// </summary>
        BABIL_PARM_SEL_NBPRESEL = 60,
        /// <summary>
        /// Sets the coarticulation context length (backward and forward) used to preselect candidates
        /// </summary>
        BABIL_PARM_SEL_PHOCONTEXT = 61,

        /// <summary> Callback synchronization, needed for the events.</summary>
        BABIL_PARM_SEL_SYNC = 63,

        /// <summary>Used with hybrid method, ask for a different voice frequency (in Hertz) in voiced and/or unvoiced parts</summary>
        BABIL_PARM_SEL_VOICEFREQ = 64,

        /// <summary>Maximum accepted pitch (used with hybrid method)</summary>
        BABIL_PARM_SEL_PITCH = 65,

        ///<summary>Sets the duration scale of the output (used with hybrid method).</summary>
        BABIL_PARM_SEL_TIME = 66,

        ///<summary>Sets VoiceFrequency and VoiceShape applied on voiced parts of the voice (used with hybrid method).</summary>
        BABIL_PARM_SEL_VOICECTRL = 67,
        ///<summary>Sets VoiceFrequency and VoiceShape applied on unvoiced parts of the voice (used with hybrid method).</summary>
        BABIL_PARM_SEL_VOICESHAPE = 68,

        ///<summary>indicates where the silences must be added</summary>
        BABIL_PARM_SEL_SELBREAK = 69,

        /// <summary>Reserved</summary>
        BABIL_PARM_SEL_RESERVED1 = 70,
        /// <summary>Reserved</summary>
        BABIL_PARM_SEL_RESERVED2 = 71,
        /// <summary>Reserved</summary>
        BABIL_PARM_SEL_RESERVED3 = 72,
        /// <summary>Reserved</summary>
        BABIL_PARM_SEL_RESERVED4 = 73,

        /// <summary>
        /// This parameter allows for selection of the voice pitch that is maximally different at any time from 
        /// pitch of all other stored voices which are within the window of user specified width around the given time.
        /// Value of 0 effectively suppresses pitch-based component of Genetic algorithm (not recommended).
        /// High values (above 4 semi-tones) are currently not recommended as they can cause problems with audible discontinuties during synthesis.
        /// </summary>
        BABIL_PARM_SEL_SPANAROUNDVOICEPITCHDELTA = 74,

        /// <summary>
        /// Parameter for the nonlinear pitch control between sentences or words.
        /// </summary>
        BABIL_PARM_PITCHNLP = 75,

        ///  <summary>  Sample size </summary>
        BABIL_PARM_SAMPLESIZE = 76,

        ///<summary>Tune the spectral shape in order to have better preemphasis audio feature by improved spectral shape.</summary>
        BABIL_PARM_AUDIOBOOST_PREEMPH = 77,
        #endregion

        /// <summary>
        /// Callback for mark receiving. A callback of type BABILE_pMarkCallback will be called
        /// at the end of each word if a marker is at this place in the text
        /// (used for script synthesis input only).
        /// </summary>
        BABIL_PARM_PTR_MARKCBOBJ = 80,

        /// <summary>
        /// Customize the coarticulation between syllables in pro duration of female voices.
        /// </summary>
        BABIL_PARM_COL_WARPING = 81,        

        /// <summary>
        /// Code page used for char* params (0 for system ANSI cp)
        /// </summary>
        BABIL_PARM_CODEPAGE = 91,
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
    }
}
