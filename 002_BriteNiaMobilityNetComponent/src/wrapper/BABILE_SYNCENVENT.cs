namespace BriteNia.MobilityNetComponent.wrapper
{
    /// <summary>
    /// All events sent through the notification callback.
    /// </summary>
    public enum BABILE_SYNCENVENT
    {
        ///<summary>BABILE_sEventCallBackStruct type for phonemes events.</summary>
        BABILE_SYNCPHOCALL = 1,
        ///<summary>BABILE_sEventCallBackStruct type for words events.</summary>
        BABILE_SYNCWORCALL = 2,
        ///<summary>BABILE_sEventCallBackStruct type for breath groups events.</summary>
        BABILE_SYNCBRECALL = 3,
        ///<summary>BABILE_sEventCallBackStruct type for sentences events.</summary>
        BABILE_SYNCSENCALL = 4,

        ///<summary> Send text to synth event</summary>
        BABILE_SYNCTXTCALL = 0x05,

        ///<summary>End of text engine event</summary>
        BABILE_SYNCEOTCALL = 0x06,

        ///<summary>duration information about new phoneme</summary>
        BABILE_SYNCDURCALL = 0x07,

        ///<summary>BABILE_sEventCallBackStruct type for diphones events.</summary>
        BABILE_SYNCDIPCALL = 8,

        ///<summary>BABILE_sEventCallBackStruct type for syllables events.</summary>
        BABILE_SYNCSYLCALL = 0x09,

		///<summary>Indicate the start of a new sample buffer.</summary>
		BABILE_SYNCNEWWINDOW = 10,

        ///<summary>Used by BABIL_PARM_ACTIVEMODULES. Must be used internally.</summary>
        BABILE_SYNCTAGCALL = 11
    }
}
