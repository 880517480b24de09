/*
 * Abstract base that leaves the three Unicode registration methods to subclasses and gives them a
 * helper that pulls the raw native database pointer out of a connection's handle.
 */
using SQLite.Net;
using System;
using System.Linq;
using System.Reflection;

namespace Briteza.LanguageModel.Core.EntityModel
{
    public abstract class SqliteUnicodeBase : ISqliteUnicode
    {
		public abstract void EnableUnicodeNoCaseCollation(SQLiteConnection db, string language = null);

		public abstract void EnableUnicodeNormalizedCollation(SQLiteConnection db, string language = null);

		public abstract void EnableUnicodeNormalizedLike(SQLiteConnection db, string language = null);

		protected static IntPtr GetDbPtr(SQLiteConnection db)
		{
			// Reflects over the handle's runtime type for the first declared property of type
			// IntPtr and reads its value; a null handle or no such property yields IntPtr.Zero.
			return (IntPtr?)db.Handle?.GetType().GetTypeInfo().DeclaredProperties.FirstOrDefault(pi => pi.PropertyType == typeof(IntPtr))?.GetValue(db.Handle) ?? IntPtr.Zero;
		}
	}
}
