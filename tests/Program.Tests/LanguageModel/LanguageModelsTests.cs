/*
 * Checks, for each language code, that a language model built from the installed data splits a
 * sample text into the expected tokens, lists the expected inflector groups in order, returns a
 * localized string for the reset inflector, and gives a predictive inflector. Each InlineData row
 * holds the language code, the raw text, the expected tokens joined by "|", and the expected group
 * names joined by spaces. The same token list from the model's own tokenizer is used for both the
 * word check and the prediction check.
 */
using System.Linq;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.TFInflectionPredictor;
using Program.Tests.SnapCore;
using Snap.Core.Services.Impl;
using SQLite.Net.Platform.Win32;
using Xunit;

namespace Program.Tests.LanguageModel
{
    /// <summary>
    /// A page set's language gets its own model (051's LanguageModelResourceMap) on the data shipped for it: the
    /// model opens, its tokenizer keeps its own abbreviations and marks, its inflector groups are those its code and
    /// its part-of-speech classes make, its inflector strings load, and it tags the words before a word to predict
    /// that word's inflection.
    /// </summary>
    public class LanguageModelsTests
    {
        /// <summary>
        /// The expected tokens show where an abbreviation keeps its period ("z.B." stays one token)
        /// and where punctuation such as "¿" and "?" is split off. Japanese and Chinese text is
        /// expected one character per token. Rows with only "RESET" expect no other inflector
        /// groups.
        /// </summary>
        [Theory]
        [InlineData("en_NZ", "Dr. Kim", "Dr.|Kim", "RESET SPECIAL VERB NOUN DESCRIBE PRONOUN BE")]
        [InlineData("es_US", "¿Sr. Pérez?", "¿|Sr.|Pérez|?", "RESET SPECIAL DET PRONOUN NOUN ADJ VERB")]
        [InlineData("es_ES", "¿Sra. Gil?", "¿|Sra.|Gil|?", "RESET SPECIAL DET PRONOUN NOUN ADJ VERB")]
        [InlineData("de", "z.B. Haus", "z.B.|Haus", "RESET SPECIAL NOUN VERB DET ADJ")]
        [InlineData("de_CH", "Dr. Meier", "Dr.|Meier", "RESET SPECIAL NOUN VERB DET ADJ")]
        [InlineData("fr", "ex. l'arbre", "ex.|l'|arbre", "RESET SPECIAL DET NOUN ADJ VERB")]
        [InlineData("it", "Sig. l'amico", "Sig.|l'|amico", "RESET SPECIAL NOUN PRONOUN ADJ VERB")]
        [InlineData("nl", "bijv. huis", "bijv.|huis", "RESET SPECIAL NOUN")]
        [InlineData("sv", "dr. Nils", "dr.|Nils", "RESET SPECIAL NOUN ADJ")]
        [InlineData("da", "alm. hus", "alm.|hus", "RESET SPECIAL NOUN ADJ")]
        [InlineData("nb", "b.m. bil", "b.m.|bil", "RESET SPECIAL NOUN ADJ")]
        [InlineData("he", "ג'ירפה׃", "ג|'|ירפה|׃", "RESET SPECIAL NOUN VERB ADJ")]
        [InlineData("pl", "dr. Nowak", "dr.|Nowak", "RESET")]
        [InlineData("cs", "např. dům", "např.|dům", "RESET")]
        [InlineData("ar", "د. علي", "د.|علي", "RESET SPECIAL")]
        [InlineData("is", "fr. Jón", "fr.|Jón", "RESET")]
        [InlineData("fi", "esim. talo", "esim.|talo", "RESET")]
        [InlineData("ja", "こんにちは。", "こ|ん|に|ち|は|。", "RESET")]
        [InlineData("zh_Hans", "我爱你。", "我|爱|你|。", "RESET")]
        [InlineData("tr", "Merhaba, dünya", "Merhaba|,|dünya", "RESET")]
        [InlineData("pt_BR", "Olá, mundo", "Olá|,|mundo", "RESET")]
        [InlineData("bg", "Здравей, свят", "Здравей|,|свят", "RESET")]
        [InlineData("lt", "Labas, pasauli", "Labas|,|pasauli", "RESET")]
        [InlineData("eu", "Kaixo, mundua", "Kaixo|,|mundua", "RESET")]
        [InlineData("ca", "Hola, món", "Hola|,|món", "RESET")]
        [InlineData("lv", "Sveiki, pasaule", "Sveiki|,|pasaule", "RESET")]
        [InlineData("hr", "Bok, svijete", "Bok|,|svijete", "RESET")]
        [InlineData("ga", "Dia duit", "Dia|duit", "RESET")]
        [InlineData("sl", "Živjo, svet", "Živjo|,|svet", "RESET")]
        [InlineData("uk", "Привіт, світе", "Привіт|,|світе", "RESET")]
        [InlineData("ko", "안녕, 세상", "안녕|,|세상", "RESET")]
        [InlineData("ru", "Привет, мир", "Привет|,|мир", "RESET")]
        [InlineData("hu", "Szia, világ", "Szia|,|világ", "RESET")]
        [InlineData("vi", "Xin chào", "Xin|chào", "RESET")]
        public void EachLanguageOpensItsOwnModelOnItsShippedData(string language, string text, string words, string inflectorGroups)
        {
            // The model is given the data root and the language code, and the word predictor and
            // SQLite unicode services are passed in as stubs alongside the Win32 SQLite platform
            // and the deep inflection predictor factory.
            var model = new LanguageModelResourceMap().CreateLanguageModel(InstalledData.RootPath, language, new StubWordPredictor(),
                new SQLitePlatformWin32(), new StubSqliteUnicode(), DeepInflectionPredictorFactory.FactoryDeepInflectionPredictorModel);

            // Joining the token texts with "|" lets one assertion check token count, order and
            // boundaries together, so "bijv. huis" must give exactly "bijv.|huis".
            Assert.Equal(words, string.Join("|", model.WordTokenize(text).Select(token => token.Text)));
            // The comparison depends on the order of the collection, and every row expects RESET
            // to come first.
            Assert.Equal(inflectorGroups, string.Join(" ", model.InflectorCollection.Select(group => group.Name)));
            // Every language is expected to return an empty localized string for the reset
            // inflector.
            Assert.Equal("", model.GetLocalizedInflectorString(model.Name, "RESET:ResetInflector"));
            // Only a non-null result is required, with the tokens of the sample text as context.
            Assert.NotNull(model.GetPredictiveInflector(model.WordTokenize(text).ToList()));
        }
    }
}
