/*
 * Tokenizer that inherits all behavior from BasicTokenizer for the given culture but supplies an
 * empty abbreviation table.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Briteza.LanguageModel.Core.Impl.Stubs
{
	public class StubTokenizer : BasicTokenizer
	{
		protected override Dictionary<string, bool> Abbreviations { get; } = new Dictionary<string, bool>();

		public StubTokenizer(CultureInfo cultureInfo) : base(cultureInfo)
		{
		}
	}
}
