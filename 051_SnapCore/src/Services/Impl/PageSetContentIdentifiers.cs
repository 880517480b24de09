/*
 * Holds the fixed content identifier strings for bundled page sets, one public static string field
 * per page set. The fields fall into families: Core First, text-based, Aphasia, Blank, PODD and
 * Gateway, MP30/MP40/MP66, and Express. The class has no methods and no other state, so a value is
 * read straight from its field. The strings follow no single format, within a family or across
 * families, so each must be copied exactly and cannot be built from a language code.
 */
using Briteza.Tts.Manifest;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Static class, so it is never instantiated; read values through the type, e.g.
    /// PageSetContentIdentifiers.CoreFirstDutchIdentifier yields "Core First NL".
    /// </summary>
    public static class PageSetContentIdentifiers
    {
        /// <summary>
        /// This is the only Core First string here with no language or region marker at all, "Core
        /// First (2)", so it cannot be derived from a locale code.
        /// </summary>
        public static string CoreFirstEnglishUSIdentifier = "Core First (2)";
        public static string CoreFirstEnglishUKIdentifier = "Core First UK";
        /// <summary>
        /// There are two English/Spanish Core First entries with distinct strings: this one, "Core
        /// First US English/Spanish", and CoreFirstSpanishEnglishBilingualIdentifier, "Core First
        /// Spanish/English". The language order in each string matches its field name.
        /// </summary>
        public static string CoreFirstEnglishSpanishBilingualIdentifier = "Core First US English/Spanish";
        /// <summary>
        /// German has four Core First entries: Metacom and PCS for Germany, marked only by DE, and
        /// PCS and METACOM for Switzerland, marked with the underscore form de_CH.
        /// </summary>
        public static string CoreFirstGermanMetacomIdentifier = "Core First DE";
        public static string CoreFirstGermanPCSIdentifier = "Core First PCS DE";
        public static string CoreFirstGermanSwitzerlandPCSIdentifier = "Core First PCS de_CH";
        public static string CoreFirstGermanSwitzerlandMetacomIdentifier = "Core First METACOM de_CH";
        public static string CoreFirstSwedishIdentifier = "Core First sv";
        public static string CoreFirstNorwegianIdentifier = "Core First NB";
        public static string CoreFirstDutchIdentifier = "Core First NL";
        public static string CoreFirstLatinAmericanSpanishIdentifier = "Core First Latin America";
        /// <summary>
        /// Spacing and casing vary even within this family: this value is "CoreFirst DA" with no
        /// space, while neighbours use "Core First", and locale markers appear as NL, sv, fr-FR or
        /// en_CA.
        /// </summary>
        public static string CoreFirstDanishIdentifier = "CoreFirst DA";
        /// <summary>
        /// The Chinese and both Portuguese values share the "Core First-L" prefix and differ only
        /// in the trailing tag, e.g. pt-BR versus pt-PT.
        /// </summary>
        public static string CoreFirstSimplifiedChineseIdentifier = "Core First-L zh-Hans";
        public static string CoreFirstBrazilianPortugueseIdentifier = "Core First-L pt-BR";
        public static string CoreFirstPortugalPortugueseIdentifier = "Core First-L pt-PT";
        public static string CoreFirstFranceFrenchIdentifier = "Core First fr-FR";
        public static string CoreFirstSpanishEnglishBilingualIdentifier = "Core First Spanish/English";
        /// <summary>
        /// The two Canadian bilingual entries use the same two tags in opposite order,
        /// "en_CA/fr_CA" and "fr_CA/en_CA"; that order is the only difference between them.
        /// </summary>
        public static string CoreFirstEnglishFrenchCanadianBilingualIdentifier = "Core First en_CA/fr_CA";
        public static string CoreFirstFrenchEnglishCanadianBilingualIdentifier = "Core First fr_CA/en_CA";
        public static string CoreFirstSpainSpanishIdentifier = "Core First Spain";
        /// <summary>
        /// Czech, Icelandic and Hebrew each have a Male and a Female field, and their strings
        /// differ only by an M or F marker, e.g. "Core First-L-M CZ" versus "Core First-L-F CZ".
        /// </summary>
        public static string CoreFirstCzechMaleIdentifier = "Core First-L-M CZ";
        public static string CoreFirstCzechFemaleIdentifier = "Core First-L-F CZ";
        public static string CoreFirstIcelandicMaleIdentifier = "CoreFirst-L-M IS";
        public static string CoreFirstIcelandicFemaleIdentifier = "CoreFirst-L-F IS";
        public static string CoreFirstItalianIdentifier = "CoreFirst-L IT";
        public static string CoreFirstScanningUSIdentifier = "Scanning CoreFirst en_US";
        public static string CoreFirstHighContrastEnglishUSIdentifier = "CoreFirst-en_US-HighContrast";
        /// <summary>
        /// The two Japanese entries differ only by the trailing "_K" on the Kanji one: "Core First
        /// ja_JP" versus "Core First ja_JP_K".
        /// </summary>
        public static string CoreFirstJapaneseHiraganaIdentifier = "Core First ja_JP";
        public static string CoreFirstJapaneseKanjiIdentifier = "Core First ja_JP_K";
        public static string CoreFirstFinnishIdentifier = "Core First fi_FI";
        public static string CoreFirstArabicIdentifier = "Core First-L AR";
        public static string CoreFirstHebrewMaleIdentifier = "CoreFirst-L HE-M";
        public static string CoreFirstHebrewFemaleIdentifier = "CoreFirst-L HE-F";
        public static string CoreFirstPolishIdentifier = "CoreFirst-pl_PL";
        public static string CoreFirstTurkishIdentifier = "CoreFirst-L TR";

        /// <summary>
        /// The US English text-based value is the bare word "Text". The others append a tag after
        /// either a space or a hyphen, e.g. "Text UK", "Text-NL", "Text es_MX".
        /// </summary>
        public static string TextBased_English_US_Identifier = "Text";
        public static string TextBased_English_UK_Identifier = "Text UK";
        public static string TextBased_Dutch_Identifier = "Text-NL";
        public static string TextBased_German_Identifier = "Text de_DE";
        public static string TextBased_Spanish_LA_Identifier = "Text es_MX";
        public static string TextBased_Swedish_Identifier = "Text sv_SE";
        public static string TextBased_Norwegian_Identifier = "Text-NB";
        public static string TextBased_Danish_Identifier = "Text-da_DK";
        public static string TextBased_Portuguese_Portugal_Identifier = "Text-pt_PT";
        public static string TextBased_Spanish_Spain_Identifier = "Text es_ES";
        public static string TextBased_Italian_Identifier = "Text-it_IT";
        public static string TextBased_French_France_Identifier = "Text-fr_FR";

        /// <summary>
        /// The first three Aphasia entries use a space before the locale and the rest use a hyphen,
        /// e.g. "Aphasia de_DE" versus "Aphasia-es_ES".
        /// </summary>
        public static string AphasiaEnglishUSIdentifier = "Aphasia en_US";
        public static string AphasiaEnglishUKIdentifier = "Aphasia en_UK";
        public static string AphasiaGermanIdentifier = "Aphasia de_DE";
        public static string AphasiaSpainSpanishIdentifier = "Aphasia-es_ES";
        public static string AphasiaLatinAmericanSpanishIdentifier = "Aphasia-es_MX";
        /// <summary>
        /// This bilingual entry joins its two locales with a hyphen, Spanish first, "es_US-en_US",
        /// unlike the slash used by the bilingual Core First and MP entries.
        /// </summary>
        public static string AphasiaEnglishSpanishBilingualIdentifier = "Aphasia-es_US-en_US";
        public static string AphasiaFrenchIdentifier = "Aphasia-fr_FR";
        public static string AphasiaItalianIdentifier = "Aphasia-it_IT";

        /// <summary>
        /// Most Blank values are "Blank", a space and a language or locale tag; the Portugal
        /// Portuguese and Japanese entries break that pattern with "Blank-L pt_PT" and "Blank_JP".
        /// </summary>
        public static string BlankEnglishUSIdentifier = "Blank US";
        public static string BlankEnglishUKIdentifier = "Blank UK";
        public static string BlankGermanIdentifier = "Blank de";
        public static string BlankSwedishIdentifier = "Blank SV";
        public static string BlankNorwegianIdentifier = "Blank NB";
        public static string BlankDutchIdentifier = "Blank nl";
        public static string BlankLatinAmericanSpanishIdentifier = "Blank es_MX";
        public static string BlankDanishIdentifier = "Blank da";
        public static string BlankSimplifiedChineseIdentifier = "Blank zh_Hans";
        public static string BlankBrazilianPortugueseIdentifier = "Blank pt_BR";
        public static string BlankFrenchIdentifier = "Blank fr-FR";
        public static string BlankSpainSpanishIdentifier = "Blank es_ES";
        public static string BlankCzechIdentifier = "Blank CZ";
        public static string BlankIcelandicIdentifier = "Blank IS";
        public static string BlankItalianIdentifier = "Blank IT";
        public static string BlankPortugalPortugueseIdentifier = "Blank-L pt_PT";
        public static string BlankSwissGermanIdentifier = "Blank de_CH";
        public static string BlankJapaneseIdentifier = "Blank_JP";
        public static string BlankFinnishIdentifier = "Blank FI";
        public static string BlankArabicIdentifier = "Blank AR";
        public static string BlankHebrewIdentifier = "Blank HE";
        public static string BlankTurkishIdentifier = "Blank TR";

        /// <summary>
        /// The AUS and US sets hold the same six variants. Forms with and without P after the
        /// number, e.g. "AUS-PODD-15P-School" and "AUS-PODD-15-School", are distinct identifiers.
        /// </summary>
        public static string PoddAus15PPreschoolIdentifier = "AUS-PODD-15P-Preschool";
        public static string PoddAus15PreschoolIdentifier = "AUS-PODD-15-Preschool";
        public static string PoddAus15PSchoolIdentifier = "AUS-PODD-15P-School";
        public static string PoddAus15SchoolIdentifier = "AUS-PODD-15-School";
        public static string PoddAus60ComplexIdentifier = "AUS-PODD-60-Complex";
        public static string PoddAus60EkwIdentifier = "AUS-PODD-60-EKW";
        public static string PoddUS15PPreschoolIdentifier = "US-PODD-15P-Preschool";
        public static string PoddUS15PreschoolIdentifier = "US-PODD-15-Preschool";
        public static string PoddUS15PSchoolIdentifier = "US-PODD-15P-School";
        public static string PoddUS15SchoolIdentifier = "US-PODD-15-School";
        public static string PoddUS60ComplexIdentifier = "US-PODD-60-Complex";
        public static string PoddUS60EkwIdentifier = "US-PODD-60-EKW";
        public static string GatewayUSAdvancedCommunicatorIdentifier = "US-Gateway-Advanced-Communicator";
        public static string GatewayUSChildFunctionalIdentifier = "US-Gateway-Child-Functional";
        public static string GatewayUSChildLanguageAndLiteracyIdentifier = "US-Gateway-Child-Language-And-Literacy";
        public static string GatewayUSProIdentifier = "US-Gateway-Pro";
        public static string GatewayUSScanningProIdentifier = "US-Gateway-Scanning-Pro";
        public static string GatewayUSTeenToAdultIdentifier = "US-Gateway-Teen-To-Adult-Functional";
        public static string GatewayUSTextIdentifier = "US-Gateway-Text";

        /// <summary>
        /// MP values are "MP", a number, a hyphen and a locale, e.g. "MP40-en_GB" for
        /// MP40EnglishUKIdentifier; the UK fields use the en_GB tag, not en_UK.
        /// </summary>
        public static string MP30EnglishAUIdentifier = "MP30-en_AU";
        public static string MP40EnglishAUIdentifier = "MP40-en_AU";
        public static string MP66EnglishAUIdentifier = "MP66-en_AU";
        public static string MP30EnglishUKIdentifier = "MP30-en_GB";
        public static string MP40EnglishUKIdentifier = "MP40-en_GB";
        public static string MP66EnglishUKIdentifier = "MP66-en_GB";
        public static string MP30EnglishUSIdentifier = "MP30-en_US";
        public static string MP40EnglishUSIdentifier = "MP40-en_US";
        public static string MP66EnglishUSIdentifier = "MP66-en_US";
        /// <summary>
        /// The bilingual MP entries separate their two locales with a slash, Spanish first.
        /// </summary>
        public static string MP30SpanishEnglishBilingualIdentifier = "MP30-es_US/en_US";
        public static string MP66SpanishEnglishBilingualIdentifier = "MP66-es_US/en_US";
        public static string MP30SpanishESIdentifier = "MP30-es_ES";
        public static string MP40SpanishESIdentifier = "MP40-es_ES";
        public static string MP66SpanishESIdentifier = "MP66-es_ES";
        public static string MP30SpanishMXIdentifier = "MP30-es_MX";
        public static string MP66SpanishMXIdentifier = "MP66-es_MX";
        public static string MP30GermanDEIdentifier = "MP30-de_DE";
        public static string MP40GermanDEIdentifier = "MP40-de_DE";
        public static string MP66GermanDEIdentifier = "MP66-de_DE";
        /// <summary>
        /// The Metacom German MP entries add a "-Metacom" suffix to the plain German value, so
        /// "MP30-de_DE" and "MP30-de_DE-Metacom" are separate identifiers.
        /// </summary>
        public static string MP30GermanDEMetacomIdentifier = "MP30-de_DE-Metacom";
        public static string MP40GermanDEMetacomIdentifier = "MP40-de_DE-Metacom";
        public static string MP66GermanDEMetacomIdentifier = "MP66-de_DE-Metacom";
        public static string MP40SpanishMXIdentifier = "MP40-es_MX";
        public static string MP40SpanishEnglishBilingualIdentifier = "MP40-es_US/en_US";

        // Express
        public static string ExpressGermanPCS18Identifier = "Express-de_DE-18-PCS";
        /// <summary>
        /// Values are "Express-", a locale tag, then "-18", with an optional variant suffix such as
        /// "-PCS", "-Metacom", "-Hiragana", "-Kanji", "-Female" or "-Male". The bilingual ones join
        /// their two tags with a hyphen.
        /// </summary>
        public static string ExpressGermanMetacom18Identifier = "Express-de_DE-18-Metacom";
        public static string ExpressEnglishUS18Identifier = "Express-en_US-18";
        public static string ExpressEnglishUK18Identifier = "Express-en_GB-18";
        public static string ExpressEnglishAU18Identifier = "Express-en_AU-18";
        public static string ExpressSpanishMX18Identifier = "Express-es_MX-18";
        public static string ExpressSpanishEnglishBilingual18Identifier = "Express-es_US-en_US-18";
        public static string ExpressDutch18Identifier = "Express-nl_NL-18";
        public static string ExpressFrench18Identifier = "Express-fr_FR-18";
        public static string ExpressFrenchCanada18Identifier = "Express-fr_CA-18";
        public static string ExpressBrazilianPortuguese18Identifier = "Express-pt_BR-18";
        /// <summary>
        /// Locale casing is not consistent: this entry writes "zh_HANS", while the Blank and Core
        /// First Chinese entries write "zh_Hans" and "zh-Hans".
        /// </summary>
        public static string ExpressSimplifiedChinese18Identifier = "Express-zh_HANS-18";
        public static string ExpressArabic18Identifier = "Express-ar_SA-18";
        public static string ExpressItalian18Identifier = "Express-it_IT-18";
        public static string ExpressSpanishES18Identifier = "Express-es_ES-18";
        public static string ExpressDanish18Identifier = "Express-da_DK-18";
        public static string ExpressSwedish18Identifier = "Express-sv_SE-18";
        public static string ExpressPolish18Identifier = "Express-pl_PL-18";
        public static string ExpressJapaneseHiragana18Identifier = "Express-ja_JP-18-Hiragana";
        public static string ExpressJapaneseKanji18Identifier = "Express-ja_JP-18-Kanji";
        public static string ExpressCanadaFrenchEnglishBilingual18Identifier = "Express-fr_CA-en_CA-18";
        public static string ExpressNorwegianBokmal18Identifier = "Express-nb_NO-18";
        public static string ExpressPortuguesePortugal18Identifier = "Express-pt_PT-18";
        /// <summary>
        /// Slovenian and Ukrainian each have a female and a male Express identifier that differ
        /// only in the final word.
        /// </summary>
        public static string ExpressSlovenian18FemaleIdentifier = "Express-sl_SI-18-Female";
        public static string ExpressSlovenian18MaleIdentifier = "Express-sl_SI-18-Male";
        public static string ExpressUkrainian18FemaleIdentifier = "Express-uk_UA-18-Female";
        public static string ExpressUkrainian18MaleIdentifier = "Express-uk_UA-18-Male";        
    }
}
