/*
 * Supplies an English abbreviation table to the shared BasicTokenizer and pairs it with a
 * self-contained check of any BasicTokenizer. EnglishTokenizer overrides only the Abbreviations
 * property and passes its culture to the base constructor. EnglishTokenizerTest holds a messy
 * sample paragraph, the token lists each sentence should yield, and the single string those tokens
 * should join back into. RunAll calls TokenizeTest and then JoinTest, stopping at the first
 * failure, and reports the result as a bool instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.English
{
    /// <summary>
    /// Apart from the constructor, the only member this subclass supplies is the abbreviation table
    /// below.
    /// </summary>
    public class EnglishTokenizer : BasicTokenizer
    {
        /// <summary>
        /// Keys are lowercase and keep their trailing period and every inner period, e.g. "u.s.a."
        /// and "et al.". The test data shows the effect: "Dr." and "Mrs." stay attached to the
        /// following name, "a.m." closes its sentence without a separate "." token, and "etc." is
        /// followed by its own "," token.
        /// </summary>
        protected override Dictionary<string, bool> Abbreviations { get; } = new Dictionary<string, bool>()
        {
            {"capt.", true }, {"dr.", true }, {"lt.", true }, {"mr.", true }, {"mrs.", true }, {"ms.", true }, {"pres.", true }, {"prof.", true }, {"rev.", true }, {"sgt.", true }, // both reg and end of phrase
            {"a.c.", false }, {"a.d.", false }, {"a.m.", false }, {"ad.", false }, {"adj.", false }, {"adm.", false }, {"admin.", false }, {"ads.", false }, {"adv.", false }, {"apr.", false }, {"asst.", false }, {"aug.", false }, {"ave.", false }, {"b.a.", false }, {"b.c.", false }, {"b.s.", false }, {"blvd.", false }, {"c.v.", false }, {"calc.", false }, {"calif.", false }, {"cent.", false }, {"cert.", false }, {"chem.", false }, {"conj.", false }, {"ct.", false }, {"d.a.", false }, {"d.c.", false }, {"dec.", false }, {"def.", false }, {"dept.", false }, {"dict.", false }, {"dir.", false }, {"doc.", false }, {"e.", false }, {"e.g.", false }, {"e.r.", false }, {"e.u.", false }, {"ed.", false }, {"eng.", false }, {"ep.", false }, {"esp.", false }, {"essen.", false }, {"est.", false }, {"et al.", false }, {"etc.", false }, {"ex.", false }, {"exc.", false }, {"execs.", false }, {"feb.", false }, {"fig.", false }, {"fr.", false }, {"fri.", false }, {"ft.", false }, {"g.o.p.", false }, {"gen.", false }, {"govt.", false }, {"h.r.", false }, {"i.d.", false }, {"i.e.", false }, {"i.q.", false }, {"inc.", false }, {"inst.", false }, {"int.", false }, {"jan.", false }, {"jr.", false }, {"jul.", false }, {"jun.", false }, {"l.a.", false }, {"l.a.p.d.", false }, {"lit.", false }, {"ln.", false }, {"ltd.", false }, {"mar.", false }, {"mass.", false }, {"med.", false }, {"milit.", false }, {"mis.", false }, {"misc.", false }, {"mo.", false }, {"mon.", false }, {"mt.", false }, {"mtg.", false }, {"n.", false }, {"n.e.", false }, {"n.w.", false }, {"n.y.", false }, {"n.y.u.", false }, {"n.y.p.d.", false }, {"no.", false }, {"nov.", false }, {"num.", false }, {"o.k.", false }, {"o.r.", false }, {"obj.", false }, {"oct.", false }, {"opp.", false }, {"ops.", false }, {"p.m.", false }, {"p.o.", false }, {"p.r.", false }, {"p.s.", false }, {"ph.d.", false }, {"phrma.", false }, {"pt.", false }, {"pts.", false }, {"r.n.", false }, {"r.o.t.c.", false }, {"r.v.", false }, {"ref.", false }, {"reg.", false }, {"rep.", false }, {"revd.", false }, {"s.", false }, {"s.e.", false }, {"s.o.", false }, {"s.w.", false }, {"sat.", false }, {"sch.", false }, {"sec.", false }, {"sept.", false }, {"sp.", false }, {"sr.", false }, {"st.", false }, {"subj.", false }, {"sun.", false }, {"t.k.o.", false }, {"thurs.", false }, {"trans.", false }, {"tue.", false }, {"tues.", false }, {"u.a.e.", false }, {"u.k.", false }, {"u.n.", false }, {"u.s.", false }, {"u.s.a.", false }, {"u.s.s.r.", false }, {"univ.", false }, {"util.", false }, {"v.", false }, {"v.p.", false }, {"v.r.", false }, {"vet.", false }, {"vol.", false }, {"vs.", false }, {"w.", false }, {"wed.", false }, {"yr.", false } // only used at end of phrase
        };

        /// <summary>
        /// The culture goes straight to BasicTokenizer; nothing else is initialised here.
        /// </summary>
        public EnglishTokenizer(System.Globalization.CultureInfo cultureInfo) : base(cultureInfo)
        { }
    }

    public class EnglishTokenizerTest
    {
        private readonly BasicTokenizer _tokenizer;

        /// <summary>
        /// The input mixes missing spaces after punctuation ("funny?Why", "worst.I"), runs of extra
        /// spaces, a space before "?", abbreviations, possessives, contractions, emoji and
        /// ellipses.
        /// </summary>
        private const string TestText =
            "Isn't it funny?Why did they choose Apple, Inc.?   I think they're   the worst.I can't stand  them! " +
            "What'd you think of their new iPad? I hadn't called Dr.  Morris because Mrs. Jones said I shouldn't tell " +
            "him about my arm. It's really starting to hurt in the a.m. Don't you think that's a good idea?" +
            " Did you talk to Ms. Albatross?" +
            " She'll want to make sure you've done your homework etc., don't you think?" +
            " William Sr. has 3 kids named William. I'm not ready to try William's new pie." +
            " Ms. Bafia's students' test scores are better than Mrs. Stenkis'. This (💩) is a pile of poo, hehe..." +
            " Don't you think that's just disgusting 😜 ?" +
            " Uh oh... I think the ellipses are broken... oh, wait - they're all good.";
        /// <summary>
        /// This is the same text after a round trip: exactly one space between tokens and between
        /// sentences, no space before "?" after the emoji or inside "(💩)", and no trailing space.
        /// </summary>
        private const string ExpectedJoined =
            "Isn't it funny? Why did they choose Apple, Inc.? I think they're the worst. I can't stand them! " +
            "What'd you think of their new iPad? I hadn't called Dr. Morris because Mrs. Jones said I shouldn't tell " +
            "him about my arm. It's really starting to hurt in the a.m. Don't you think that's a good idea? Did you talk to Ms. Albatross? " +
            "She'll want to make sure you've done your homework etc., don't you think? William Sr. has 3 kids named William. I'm not ready to try William's new pie. " +
            "Ms. Bafia's students' test scores are better than Mrs. Stenkis'. This (💩) is a pile of poo, hehe... " +
            "Don't you think that's just disgusting 😜? Uh oh... I think the ellipses are broken... oh, wait - they're all good.";

        /// <summary>
        /// Text is the morphemes concatenated in order, so {"can", "'t"} gives "can't"; the list is
        /// copied, so later changes to the source sequence do not alter the token.
        /// </summary>
        private class TestToken : IWordToken
        {
            public TestToken(IEnumerable<string> morphemes)
            {
                Morphemes = new List<string>(morphemes);
                Text = string.Concat(Morphemes);
            }

            public IReadOnlyList<string> Morphemes { get; }
            public string Text { get; }
        }

        /// <summary>
        /// Each inner list holds one sentence, in order. Punctuation and ellipses are separate
        /// tokens, while abbreviation periods, apostrophes and possessive quotes stay inside the
        /// word. The seventh sentence has no final "." because the period of "a.m." also ends it.
        /// </summary>
        private readonly List<List<string>> _expectedTokenizedText = new List<List<string>>()
        {
            new List<string>() { "Isn't", "it", "funny", "?" },
            new List<string>() { "Why", "did", "they", "choose", "Apple", ",", "Inc.", "?" },
            new List<string>() { "I", "think", "they're", "the", "worst", "." },
            new List<string>() { "I", "can't", "stand", "them", "!" },
            new List<string>() { "What'd", "you", "think", "of", "their", "new", "iPad", "?" },
            new List<string>() { "I", "hadn't", "called", "Dr.", "Morris", "because", "Mrs.", "Jones", "said", "I",
                "shouldn't", "tell", "him", "about", "my", "arm", "." },
            new List<string>() { "It's", "really", "starting", "to", "hurt", "in", "the", "a.m." },
            new List<string>() { "Don't", "you", "think", "that's", "a", "good", "idea", "?" },
            new List<string>() { "Did", "you", "talk", "to", "Ms.", "Albatross", "?" },
            new List<string>() { "She'll", "want", "to", "make", "sure", "you've", "done", "your", "homework", "etc.", ",",
                "don't", "you", "think", "?"},
            new List<string>() {"William", "Sr.", "has", "3", "kids", "named", "William", "."},
            new List<string>() {"I'm", "not", "ready", "to", "try", "William's", "new", "pie", "."},
            new List<string>() { "Ms.", "Bafia's", "students'", "test", "scores", "are", "better", "than", "Mrs.", "Stenkis'", "." },
            new List<string>() { "This", "(", "💩", ")", "is", "a", "pile", "of", "poo", ",", "hehe", "..." },
            new List<string>() { "Don't", "you", "think", "that's", "just", "disgusting", "😜", "?" },
            new List<string>() { "Uh", "oh", "..." },
            new List<string>() { "I", "think", "the", "ellipses", "are", "broken", "...", "oh", ",", "wait", "-", "they're", "all", "good", "." },
        };

        /// <summary>
        /// Only stores the tokenizer; no tokenizing happens until a test method is called.
        /// </summary>
        public EnglishTokenizerTest(BasicTokenizer tokenizer)
        {
            _tokenizer = tokenizer;
        }

        /// <summary>
        /// Returns false at the first failing test, so JoinTest does not run when TokenizeTest
        /// fails.
        /// </summary>
        public bool RunAll()
        {
            if (!TokenizeTest())
            { return false; }
            if (!JoinTest())
            { return false; }

            return true;
        }

        public bool TokenizeTest()
        {
            bool res = true;
            // Each sentence sequence is turned into a list so it can be compared by index below.
            var sentences =
               _tokenizer.SentenceTokenize(TestText)
                   .Select(x => x.ToList())
                   .ToList();
            // Counts must match first: the indexed lookup below would throw if the tokenizer
            // produced fewer sentences, and extra sentences would otherwise go unnoticed.
            if (_expectedTokenizedText.Count != sentences.Count)
            { return false; }
            // Each expected sentence is compared with the actual one at the same index using
            // ordinal string equality; the loop does not stop early and clears res for every
            // mismatch.
            foreach (var sentence in _expectedTokenizedText.Where((sentence, i) => !sentence.SequenceEqual(sentences[i])))
            {
                res = false;
            }

            return res;
        }

        public bool JoinTest()
        {
            // All sentences are flattened into one token stream, so Join must decide on its own
            // where sentence breaks get a space, e.g. "funny", "?", "Why" must yield "funny? Why".
            String res = _tokenizer.Join(_expectedTokenizedText.SelectMany(s => s));
            if (res != ExpectedJoined)
            { return false; }
            return true;
        }
    }
}
