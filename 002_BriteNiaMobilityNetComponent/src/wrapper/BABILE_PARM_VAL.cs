using System;
using System.Collections.Generic;

namespace BriteNia.MobilityNetComponent.wrapper
{
    /// <summary>
    /// Indicates the value of "BABIL_PARM_VAL_SPEAKONPUNCTUATION".
    /// </summary>
    [Flags]
    public enum BABILE_PARM_VAL
    {
        ///<summary>
        /// 9 094 words. (Most common words in the English language "Oxford Picture Dictionary")
        /// </summary>
        BABIL_PARM_VAL_SENTENCE_EXTRALONG = 9,
        ///<summary>
        /// 9 009 words. (Spoken word frequency: most common in the US)
        /// </summary>
        BABIL_PARM_VAL_SENTENCE_LONG = 8,
        ///<summary>
        /// 8 421 words. (Words and phrases - Peace Corps)
        /// </summary>
        BABIL_PARM_VAL_SENTENCE_MED = 7,
        ///<summary>
        /// 867 words. (Words and phrases - Basic business English School of Hotel Administration, Cornell University.)
        /// </summary>
        BABIL_PARM_VAL_SENTENCE_SHORT = 6,
        ///<summary>
        /// 745 words. (Words and phrases - SAT Test (US))
        /// </summary>
        BABIL_PARM_VAL_SENTENCE_EXTRASHORT = 5,

        /// <summary>
        /// The synthesizer itself finds the fundamental punctuation defaults, if any, sent by the ODT module.
        /// </summary>
        BABIL_PARM_VAL_SPEAKONTEXT = 0,
        /// <summary>
        /// Like BABIL_PARM_VAL_SPEAKONTEXT plus comma, period, semi-colon, colon, carriage return and line feed.
        /// </summary>
        BABIL_PARM_VAL_SPEAKONWORD = 1,
        /// <summary>
        /// Like BABIL_PARM_VAL_SPEAKONWORD plus whenever a letter or digit is sent.
        /// </summary>
        BABIL_PARM_VAL_SPEAKONCHAR = 2,
        /// <summary>
        /// Implicit spelling: whenever a word is sent, a pronunciation is generated for the written word just like for written text. The voice does NOT let the user hear a synthesized spelling of the typed word.
        /// </summary>
        BABIL_PARM_VAL_SPEAKONIWOR = 3,

        /// <summary>
        /// Send word sync events.
        /// </summary>
        BABIL_PARM_VAL_SYNCONWORDS = 2,

        /// <summary>
        /// The SEL values are single bits from 1 to 64, so any subset can be OR-ed into one mask.
        /// For example, phonemes plus words gives 1 | 2 = 3.
        /// </summary>
        BABIL_PARM_SEL_VAL_SYNCONPHONEMES = 1,
        /// <summary>
        /// The value 2 is also used by SPEAKONCHAR and SYNCONWORDS, so the parameter it is passed
        /// with decides what it means. Per the BABIL_PARM_MBR_SYNC summary, this is the default for
        /// that parameter.
        /// </summary>
        BABIL_PARM_SEL_VAL_MBR_SYNCONWORDS = 2,

        /// <summary>
        /// Breath-group and sentence events take the next two bits, 4 and 8, so they combine with
        /// phoneme and word events without overlap.
        /// </summary>
        BABIL_PARM_SEL_VAL_SYNCONBREATHG = 4,
        BABIL_PARM_SEL_VAL_SYNCONSENTENCE = 8,

        /// <summary>
        /// Duration and diphone events use bits 16 and 32, and so correspond to the
        /// BABILE_SYNCDURCALL and BABILE_SYNCDIPCALL event kinds.
        /// </summary>
        BABIL_PARM_SEL_VAL_SYNCONDURCALL = 16,
        BABIL_PARM_SEL_VAL_SYNCONDIPHONES = 32,

        /// <summary>
        /// This is the highest bit here. Setting every SEL bit together gives 1+2+4+8+16+32+64 =
        /// 127.
        /// </summary>
        BABIL_PARM_SEL_VAL_SYNCONTAG = 64,
    }
}
