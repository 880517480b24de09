using System.Collections.Generic;
using System.Globalization;
using Briteza.LanguageModel.Core.Impl;


namespace Briteza.LanguageModel.Dutch
{
    /// <inheritdoc />
    /// <summary>
    /// Provides Dutch-specific tokenizer.  See abstract base class for tokenization methods.
    /// </summary>
    public class DutchTokenizer : BasicTokenizer
    {
        /// <summary>
        /// Gets the abbreviations.
        /// </summary>
        /// <value>The abbreviations.</value>
        protected override Dictionary<string, bool> Abbreviations { get; } =
            new Dictionary<string, bool>
            {
                {"a.h.w.", false}, {"a.s.", false}, {"begr.", false}, {"dir.", true}, {"geb.", false},
                {"gesch.", false}, {"j.l.", false}, {"k.k.", false}, {"L.S.", false}, {"m.b.t.", false},
                {"o.a.", false}, {"o.l.v.", true}, {"o.m.", false}, {"ong.", false}, {"oorspr.", false},
                {"overl.", false}, {"v.a.", false}, {"zgn.", false}, {"a.u.b.", false}, {"bijv.", false},
                {"ca.", false}, {"dhr.", true}, {"d.w.z.", false}, {"e.a.", false}, {"e.d.", false}, {"enz.", false},
                {"i.e.", false}, {"i.p.v.", false}, {"i.v.m.", false}, {"jl.", false}, {"m.a.w.", false},
                {"mevr.", true}, {"m.i.v.", false}, {"m.n.", false}, {"mw.", true}, {"n.a.v.", false},
                {"p.m.", false}, {"p.u.", false}, {"p.w.", false}, {"t.a.v.", false}, {"t.o.v.", false},
                {"z.s.m.", false}, {"A.B.N.", false}, {"b.d.", false}, {"b.g.g.", false}, {"bijl.", false},
                {"blz.", false}, {"B.T.W.", false}, {"b.v.", false}, {"bv.", false}, {"d.d.", false},
                {"d.m.v.", false}, {"ex.", false}, {"excl.", false}, {"i.b.v.", false}, {"i.h.a.", false},
                {"i.h.b.", false}, {"incl.", false}, {"m.b.v.", false}, {"n.m.m.", false},
                {"p.d.", false}, {"t.l.v.", true}, {"volg.", false}, {"v.r.n.l.", false}
            };


        /// <summary>
        /// Initializes a new instance of the <see cref="DutchTokenizer"/> class.
        /// </summary>
        /// <param name="cultureInfo">The culture info.</param>
        public DutchTokenizer(CultureInfo cultureInfo) : base(cultureInfo)
        {
        }
    }
}
