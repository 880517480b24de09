using System;
using System.Runtime.InteropServices;

namespace BriteNia.MobilityNetComponent.wrapper
{
    /// <summary>
    /// Mark callback structure.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct BABILE_sEventCallBackStruct
    {
        /// <summary>Size of the structure.</summary>
        public uint size; // sizeof CBstruc

        /// <summary>
        /// Event that occurred. May be:
        /// - BABILE_SYNCPHOCALL      : phoneme event index. Note that viseme field is provided.
        /// - BABILE_SYNCWORCALL      : word event index 
        /// - BABILE_SYNCBRECALL      : breath group event index 
        /// - BABILE_SYNCSENCALL      : sentence event index 
        /// - BABILE_SYNCDURCALL      : duration of phoneme event index. Set BABILE_CBINITDURATION when call BABILE_InitStruct
        /// - BABILE_SYNCDIPCALL      : diphone event. Note that viseme field is not used.
        /// - BABILE_SYNCTAGCALL      : used if a tag call occur and event notif are reganabled by user
        /// - BABILE_SYNCTXTCALL      : new ODT text sent to voice   
        /// - BABILE_SYNCEOTCALL      : voice reached end of text to synthesize
        /// </summary>
        public BABILE_SYNCENVENT event_type;

        /// <summary>Reserved.</summary>
        public IntPtr obj;

        /// <summary>
        /// Indicates location in sample buffer. This is the sample buffer written to obj by the synthesizer. It will correspond to the last valid sample buffer delivered to the call-back function. It should be noted that the latest samples have probably not yet been played.
        /// pos 
        /// Position of text are available in three cases
        /// - For BABILE_SYNCPHOCALL
        /// - For BABILE_SYNCWORCALL if BABIL_PARM_MSGMASK is set to BABILE_SNDWORTEXT (telling OdtServer to send raw text).
        /// - For BABILE_SYNCPHOCALL if BABIL_PARM_MSGMASK is set to BABILE_SNDWORTEXT (telling OdtServer to send raw text).
        /// 
        /// If pos is zero or not supported, use the offset (off and len)
        /// </summary>
        public int pos;

        /// <summary>
        /// offset from the beginning of text (in bytes). SBD3.0 odt must be linked to compute this value; len is already supported even without SBD linking. Offset computing start from 0  (e.g text = "Hello World" -> "Hello " offset = 0, len = 6, "World" offset = 6 len = 5)
        /// </summary>
        public int off;
        /// <summary>
        /// length of the current corresponding word (in bytes). This information will be filled only if BABIL_PARM_SYNC has the bit msgtext set to true (like BABILE_SYNCTXTCALL) (only SPELL synthesis let you know the type of input synthesized type set with BABIL_PARM_SYNC//msgtext)
        /// </summary>
        public int len;
        /// <summary>
        /// Mouth viseme. Working when event_type is BABILE_SYNCPHOCALL.
        /// </summary>
        public int viseme;
    }
}
