/*
 * Supplies Swedish-specific data to the inherited BasicTokenizer behaviour: a table of
 * abbreviation spellings, each paired with a true or false flag, exposed through the overridden
 * Abbreviations property. The class declares no logic of its own beyond the constructor, so
 * everything else it does comes from the base type. The table is built once per instance, because
 * it is an instance auto-property initializer rather than a static field, and each tokenizer
 * therefore owns a separate, mutable copy. The only setup a caller needs is to construct it with a
 * CultureInfo.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Swedish
{
    /// <summary>
    /// ExcludeFromCodeCoverage tells coverage tools to skip this class, which holds almost nothing
    /// but data. The class has no access modifier, so it is internal to its assembly and cannot be
    /// used directly from outside it. Because the property below is get-only, the dictionary
    /// instance cannot be replaced after construction, although its entries can still be added or
    /// removed.
    /// </summary>
    [ExcludeFromCodeCoverage]
    class SwedishTokenizer : BasicTokenizer
    {
        /// <summary>
        /// Each key is a lowercase abbreviation ending in a period, such as "t.ex." or
        /// "h.h.k.k.h.h.". The nine entries from "a.k.a." through "ö.h." map to true, and every
        /// later entry maps to false. The default comparer is ordinal and case-sensitive, so "Dr."
        /// does not match "dr.", and an "ö" written as "o" plus a combining mark does not match
        /// "ö.h.". The initializer calls Add for each pair, so a key listed twice would throw
        /// ArgumentException on every construction. The initializer runs before the base
        /// constructor, so the table is already filled if that constructor reads it.
        /// </summary>
        protected override Dictionary<string, bool> Abbreviations { get; } =
                                           new Dictionary<string, bool>() {
                                               { "a.k.a.", true },
                                               { "d.y.", true },
                                               { "dr.", true },
                                               { "e.m.", true },
                                               { "f.kr.", true },
                                               { "m.fl.", true },
                                               { "m.m.", true },
                                               { "prof.", true },
                                               { "ö.h.", true },
                                               { "bl.a.", false },
                                               { "d.v.", false },
                                               { "d.v.s.", false },
                                               { "d.ä.", false },
                                               { "f.d.", false },
                                               { "etc.", false },
                                               { "f.n.", false },
                                               { "f.ö.", false },
                                               { "fr.o.m.", false },
                                               { "i.o.m.", false },
                                               { "kl.", false },
                                               { "m.h.a.", false },
                                               { "o.d.", false },
                                               { "o.s.v.", false },
                                               { "p.g.a.", false },
                                               { "s.k.", false },
                                               { "t.ex.", false },
                                               { "t.o.m.", false },
                                               { "t.v.", false },
                                               { "a.a.", false },
                                               { "a.d.", false },
                                               { "agr.", false },
                                               { "alt.", false },
                                               { "ang.", false },
                                               { "anm.", false },
                                               { "art.", false },
                                               { "avd.", false },
                                               { "avl.", false },
                                               { "b.b.", false },
                                               { "b.g.", false },
                                               { "b.h.", false },
                                               { "b.r.b.", false },
                                               { "b.t.w.", false },
                                               { "betr.", false },
                                               { "bif.", false },
                                               { "civ.ek.", false },
                                               { "civ.ing.", false },
                                               { "co.", false },
                                               { "d.m.", false },
                                               { "d.s.", false },
                                               { "d.s.o.", false },
                                               { "dir.", false },
                                               { "div.", false },
                                               { "doc.", false },
                                               { "dyl.", false },
                                               { "dåv.", false },
                                               { "e.a.g.", false },
                                               { "e.d.", false },
                                               { "e.kr.", false },
                                               { "e.o.", false },
                                               { "e.u.", false },
                                               { "eftr.", false },
                                               { "eg.", false },
                                               { "ekon.", false },
                                               { "em.", false },
                                               { "enl.", false },
                                               { "ev.", false },
                                               { "ex.", false },
                                               { "exkl.", false },
                                               { "f.", false },
                                               { "f.k.", false },
                                               { "f.m.", false },
                                               { "f.v.b.", false },
                                               { "f.v.t.", false },
                                               { "farm.", false },
                                               { "ff.", false },
                                               { "fig.", false },
                                               { "forts.", false },
                                               { "fr.", false },
                                               { "fr.a.", false },
                                               { "följ.", false },
                                               { "föreg.", false },
                                               { "förf.", false },
                                               { "g.s.", false },
                                               { "gr.", false },
                                               { "h.h.k.k.h.h.", false },
                                               { "h.k.h.", false },
                                               { "h.m.", false },
                                               { "ill.", false },
                                               { "inkl.", false },
                                               { "jur.", false },
                                               { "kand.", false },
                                               { "kap.", false },
                                               { "lb.", false },
                                               { "leg.", false },
                                               { "lic.", false },
                                               { "lisp.", false },
                                               { "m.a.a.", false },
                                               { "m.a.o.", false },
                                               { "m.a.p.", false },
                                               { "m.h.t.", false },
                                               { "m.m.d.", false },
                                               { "m.v.h.", false },
                                               { "mag.", false },
                                               { "milj.", false },
                                               { "mom.", false },
                                               { "möjl.", false },
                                               { "n.b.", false },
                                               { "näml.", false },
                                               { "nästk.", false },
                                               { "o.", false },
                                               { "o.dyl.", false },
                                               { "o.m.s.", false },
                                               { "o.s.a.", false },
                                               { "odont.", false },
                                               { "omkr.", false },
                                               { "op.", false },
                                               { "ordf.", false },
                                               { "p.gr.", false },
                                               { "pers.", false },
                                               { "pol.", false },
                                               { "prel.", false },
                                               { "r.i.p.", false },
                                               { "rc.", false },
                                               { "ref.", false },
                                               { "resp.", false },
                                               { "rst.", false },
                                               { "s.a.s.", false },
                                               { "s.m.", false },
                                               { "s.m.s.", false },
                                               { "s.st.", false },
                                               { "sek.", false },
                                               { "sekr.", false },
                                               { "sid.", false },
                                               { "sign.", false },
                                               { "sistl.", false },
                                               { "sk.", false },
                                               { "skålp.", false },
                                               { "sp.", false },
                                               { "spec.", false },
                                               { "st.", false },
                                               { "st.f.", false },
                                               { "stud.", false },
                                               { "särsk.", false },
                                               { "t.h.", false },
                                               { "tab.", false },
                                               { "tekn.", false },
                                               { "tel.", false },
                                               { "teol.", false },
                                               { "tf.", false },
                                               { "tim.", false },
                                               { "tr.", false },
                                               { "trol.", false },
                                               { "u.p.a.", false },
                                               { "urspr.", false },
                                               { "utg.", false },
                                               { "v.", false },
                                               { "v.d.", false },
                                               { "w.", false },
                                               { "ä.k.s.", false },
                                               { "äv.", false },
                                               { "å.k.", false },
                                               { "ö.g.", false },
                                               { "ök.", false },
                                               { "övers.", false }
                                           };

        /// <summary>
        /// Passes the culture to the base type unchanged and adds no state of its own. Nothing here
        /// checks for null, so a null culture is forwarded as it is.
        /// </summary>
        public SwedishTokenizer(CultureInfo cultureInfo) : base(cultureInfo) { }
    }
}
