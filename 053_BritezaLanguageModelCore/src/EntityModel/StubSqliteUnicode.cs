/*
 * No-op implementation of the Unicode registration contract: every method returns at once, leaving
 * the connection unchanged whatever language is passed.
 */
using SQLite.Net;

namespace Briteza.LanguageModel.Core.EntityModel
{
	public class StubSqliteUnicode : ISqliteUnicode
	{
		public void EnableUnicodeNoCaseCollation(SQLiteConnection db, string language = null)
		{
		}

		public void EnableUnicodeNormalizedCollation(SQLiteConnection db, string language = null)
		{
		}

		public void EnableUnicodeNormalizedLike(SQLiteConnection db, string language = null)
		{
		}
	}
}
