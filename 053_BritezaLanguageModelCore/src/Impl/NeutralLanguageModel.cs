/*
 * Wraps another language model under the fixed name NEUT and gives the caller a setter, through
 * the constructor's out parameter, that swaps the wrapped model later.
 */
using System;

namespace Briteza.LanguageModel.Core.Impl
{
    public class NeutralLanguageModel : WrapperLanguageModel
    {
        public static readonly string NeutralLanguageModelName = "NEUT";

        public NeutralLanguageModel(ILanguageModel initialImplementation, out Action<ILanguageModel> updateImplementation)
            : base(initialImplementation)
        {
            updateImplementation = UpdateImplementation;
        }

        private void UpdateImplementation(ILanguageModel implementation)
        {
            WrappedLanguageModel = implementation;
        }
    }
}
