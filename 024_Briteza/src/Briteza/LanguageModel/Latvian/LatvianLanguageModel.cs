/*
 * Adapts the lite language model for Latvian by passing every constructor dependency to the base
 * and supplying fixed language values.
 */
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Latvian
{
	public class LatvianLanguageModel : LiteLanguageModel
	{
		/// <summary>
		/// The name is passed to the base ahead of the code "lv", and the base's last two arguments
		/// are always null and false.
		/// </summary>
		public LatvianLanguageModel(string rootPath, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name) : 
			base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "lv", deepInflectionPredictorModelFactory, null, false)
		{
		}

		protected override string LanguageTagName => "Latvian";
	}
}
