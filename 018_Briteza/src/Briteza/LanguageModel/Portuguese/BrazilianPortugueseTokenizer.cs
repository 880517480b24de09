namespace Briteza.LanguageModel.Portuguese
{
    using Core.Impl;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Класс, реализующий логику токенизации бразильского варианта португальского языка.
    /// </summary>
    public class BrazilianPortugueseTokenizer : BasicTokenizer
    {
        /// <summary>
        /// Инициализация нового экземпляра класса.
        /// </summary>
        public BrazilianPortugueseTokenizer() : base(new CultureInfo("pt-br"))
        {
        }

        /// <summary>
        /// Получает словарь с пунктуацией, в которой разбиение зависит от соседних символов
        /// и списком специальных правил для классификации каждого из этих символов.
        /// </summary>
        protected override Dictionary<string, TokenSplitDelegate[]> InterwordPunctuationSplitDelegates { get; } =
            new Dictionary<string, TokenSplitDelegate[]>
            {
                ["."] =
                new TokenSplitDelegate[]
                {
                    DoNotSplitNumbersDelegate,
                    DoNotSplitInternetAddressDelegate,
                    DoNotSplitDateDelegate
                },
                [","] =
                new TokenSplitDelegate[]
                {
                    DoNotSplitNumbersDelegate
                },
                [":"] =
                    new TokenSplitDelegate[]
                    {
                        DoNotSplitTimeDelegate,
                        DoNotSplitInternetAddressDelegate
                    }
            };

        /// <summary>
        /// Получает словарь с аббревиатурами специфичными для текущей культуры с признаками конца предложения.
        /// </summary>
        protected override Dictionary<string, bool> Abbreviations { get; } =
            new Dictionary<string, bool>
            {
                ["Al."] = false,
                ["And."] = false,
                ["Apt."] = false,
                ["Av."] = false,
                ["Bl."] = false,
                ["Cond."] = true,
                ["Cx."] = false,
                ["Dir."] = false,
                ["Ed."] = false,
                ["Esq."] = false,
                ["Lg."] = false,
                ["cap."] = false,
                ["Dr."] = true,
                ["Prof."] = true,
                ["Sr."] = true,
                ["Sra."] = true,
                ["Seg."] = false,
                ["Ter."] = false,
                ["Qua."] = false,
                ["Qui."] = false,
                ["Sex."] = false,
                ["Sáb."] = false,
                ["Dom."] = false,
                ["Jan."] = false,
                ["Fev."] = false,
                ["Mar."] = false,
                ["Abr."] = false,
                ["Mai."] = false,
                ["Jun."] = false,
                ["Jul."] = false,
                ["Ago."] = false,
                ["Set."] = false,
                ["Out."] = false,
                ["Nov."] = false,
                ["Dez."] = false
            };
    }
}
