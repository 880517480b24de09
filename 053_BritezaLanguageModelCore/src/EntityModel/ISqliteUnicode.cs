/*
 * Contract for registering Unicode case-insensitive and normalized collations, and a normalized
 * LIKE, on a SQLite.Net connection for an optional language.
 */
using SQLite.Net;

namespace Briteza.LanguageModel.Core.EntityModel
{
	public interface ISqliteUnicode
	{
		void EnableUnicodeNoCaseCollation(SQLiteConnection db, string language = null);
		void EnableUnicodeNormalizedCollation(SQLiteConnection db, string language = null);
		void EnableUnicodeNormalizedLike(SQLiteConnection db, string language = null);
	}
}
