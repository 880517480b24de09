/*
 * Specializes LiteLanguageModel for Croatian, fixing the base language code to "hr" and the tag
 * name to "Croatian".
 */
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using Briteza.LanguageModel.Core.EntityModel;


using SQLite.Net;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;
using SQLite.Net.Platform;

namespace Briteza.LanguageModel.Croatian
{
    public class CroatianLanguageModel
        : LiteLanguageModel
    {
        /// <summary>
        /// Arguments are reordered for the base: name comes before "hr", then the factory, then
        /// null and false.
        /// </summary>
        public CroatianLanguageModel (string rootPath, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name)
             : base( rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "hr", deepInflectionPredictorModelFactory, null, false )
        {
        }

        protected override string LanguageTagName {  get { return "Croatian"; } }
    }
}
