/*
 * Enumerates the 16-bit codes that select a language, one named member per code, with a default
 * member first and the remaining members following in one evenly spaced sequence.
 */
namespace BriteNia.MobilityNetComponent.wrapper
{
    /// <summary>
    /// Language code used by BABIL_PARM_LANGUAGECODE.
    /// </summary>
    public enum BABILE_LANGUAGE_CODE : short
    {
        /// <summary>
        /// From here through the last member, each value is exactly 256 above the one before it,
        /// for example 12886 + 256 = 13142 for the next member.
        /// </summary>
        BABILE_LANGUAGE_CODE_DEFAULT = 12886,
        BABILE_LANGUAGE_CODE_ARM = 13142,
        BABILE_LANGUAGE_CODE_CZC = 13398,
        BABILE_LANGUAGE_CODE_DUB = 13654,
        BABILE_LANGUAGE_CODE_DUN = 13910,
        BABILE_LANGUAGE_CODE_ENG = 14166,
        BABILE_LANGUAGE_CODE_ENU = 14422,
        BABILE_LANGUAGE_CODE_FRF = 14678,
        BABILE_LANGUAGE_CODE_DAD = 14934,
        BABILE_LANGUAGE_CODE_NON = 15190,
        BABILE_LANGUAGE_CODE_FIF = 15446,
        BABILE_LANGUAGE_CODE_SPM = 15702,
        BABILE_LANGUAGE_CODE_SPU = 15958,
        BABILE_LANGUAGE_CODE_RUR = 16214,
        BABILE_LANGUAGE_CODE_GED = 16470,
        BABILE_LANGUAGE_CODE_GRG = 16726,
        BABILE_LANGUAGE_CODE_ISI = 16982,
        BABILE_LANGUAGE_CODE_ITI = 17238,
        BABILE_LANGUAGE_CODE_POB = 17494,
        BABILE_LANGUAGE_CODE_POE = 17750,
        BABILE_LANGUAGE_CODE_SPS = 18006,
        BABILE_LANGUAGE_CODE_SWS = 18262,
        BABILE_LANGUAGE_CODE_TUT = 18518,
        BABILE_LANGUAGE_CODE_FRC = 18774,
        BABILE_LANGUAGE_CODE_FAF = 19030,
        BABILE_LANGUAGE_CODE_POP = 19286,
        BABILE_LANGUAGE_CODE_HUH = 19542,
        /// <summary>
        /// From here the members are named as language-region pairs instead of three-letter codes,
        /// yet the 256 step continues unbroken.
        /// </summary>
        BABILE_LANGUAGE_CODE_EN_IN = 19798,
        BABILE_LANGUAGE_CODE_CA_ES = 20054,
        BABILE_LANGUAGE_CODE_JA_JP = 20310,
        BABILE_LANGUAGE_CODE_ZH_CN = 20566,
        BABILE_LANGUAGE_CODE_SV_FI = 20822,
        BABILE_LANGUAGE_CODE_SC_SE = 21078,
        BABILE_LANGUAGE_CODE_GB_SE = 21334,
        BABILE_LANGUAGE_CODE_EN_AU = 21590,
        BABILE_LANGUAGE_CODE_KO_KR = 21846,
        BABILE_LANGUAGE_CODE_FO_FO = 22102,
        /// <summary>
        /// The underlying type is short, so any value above 32767 will not compile; at 22358 this
        /// member leaves room for 40 more steps of 256 (22358 + 40 × 256 = 32598).
        /// </summary>
        BABILE_LANGUAGE_CODE_NS_SAM = 22358
    }
}
