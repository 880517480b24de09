/*
 * Enables Unicode-aware collation and LIKE matching on an iOS SQLite connection by passing the
 * connection's native handle and an optional language code to three native functions.
 */
namespace Snap.Core.Sqlite
{
    using SQLite.Net;
    using Briteza.LanguageModel.Core.EntityModel;
    using System.Runtime.InteropServices;

    public class SqliteUnicodeIos : SqliteUnicodeBase
    {
        /// <summary>
        /// The "__Internal" library name binds to functions linked into the app's own executable
        /// instead of a separately loaded library.
        /// </summary>
        [DllImport("__Internal", CallingConvention = CallingConvention.Cdecl)]
        private static extern int set_unicode_nocase_collation(
            System.IntPtr db,
            string language_code);

        [DllImport("__Internal", CallingConvention = CallingConvention.Cdecl)]
        private static extern int set_unicode_normalized_collation(
            System.IntPtr db,
            string language_code);

        [DllImport("__Internal", CallingConvention = CallingConvention.Cdecl)]
        private static extern int set_unicode_normalized_like(
            System.IntPtr db,
            string language_code);

        /// <summary>
        /// The language argument defaults to null and is passed through unchanged; what null
        /// selects is left to the native side.
        /// </summary>
        public override void EnableUnicodeNoCaseCollation(SQLiteConnection db, string language = null)
        {
            set_unicode_nocase_collation(GetDbPtr(db), language);
        }

        public override void EnableUnicodeNormalizedCollation(SQLiteConnection db, string language = null)
        {
            set_unicode_normalized_collation(GetDbPtr(db), language);
        }

        public override void EnableUnicodeNormalizedLike(SQLiteConnection db, string language = null)
        {
            set_unicode_normalized_like(GetDbPtr(db), language);
        }
    }
}
