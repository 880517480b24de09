/*
 * Enables Unicode collation and LIKE matching on a Windows SQLite connection by forwarding each
 * call to an architecture-specific implementation chosen on first use. Each of the four private
 * nested classes binds the same three native functions from SQLiteUnicode.Win32.dll in its own
 * architecture subfolder, using the same folder names as SqlitePlatformWin32. Because P/Invoke
 * loads a library on the first call into it, only the DLL for the running architecture is ever
 * loaded.
 */
namespace Snap.Core.Sqlite
{
    using System;
    using System.Runtime.InteropServices;

    using SQLite.Net;
    using Briteza.LanguageModel.Core.EntityModel;

    public class SqliteUnicodeWin32 : SqliteUnicodeBase
    {
        ISqliteUnicode _impl;
        /// <summary>
        /// Created on the first Enable call and reused after that; an unsupported architecture
        /// throws from that first call, not from the constructor.
        /// </summary>
        ISqliteUnicode Impl 
            => _impl ?? (_impl = FactorySqliteUnicodeWin32());

        /// <summary>
        /// All three overrides are plain forwards, so behavior, including the handling of a null
        /// language, comes from the nested implementation.
        /// </summary>
        public override void EnableUnicodeNoCaseCollation(SQLiteConnection db, string language = null) =>
            Impl.EnableUnicodeNoCaseCollation(db, language);
        public override void EnableUnicodeNormalizedCollation(SQLiteConnection db, string language = null) =>
            Impl.EnableUnicodeNormalizedCollation(db, language);
        public override void EnableUnicodeNormalizedLike(SQLiteConnection db, string language = null) =>
            Impl.EnableUnicodeNormalizedLike(db, language);

        /// <summary>
        /// Maps the process architecture to its implementation: X86, X64, Arm and Arm64 each get
        /// their own class, and nothing else is supported.
        /// </summary>
        private ISqliteUnicode FactorySqliteUnicodeWin32()
        {
            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.X86:
                    return new SqliteUnicodeWinX86();
                case Architecture.X64:
                    return new SqliteUnicodeWinX64();
                case Architecture.Arm:
                    return new SqliteUnicodeWinARM();
                case Architecture.Arm64:
                    return new SqliteUnicodeWinARM64();
            }

            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Binds the native functions from the x86 subfolder; its methods pass the handle from
        /// GetDbPtr and the language straight to them.
        /// </summary>
        private class SqliteUnicodeWinX86 : ISqliteUnicode
        {
            /// <summary>
            /// Each implementation needs its own Interop class because a DllImport library name
            /// must be a compile-time constant, so the path cannot be chosen at run time inside one
            /// declaration.
            /// </summary>
            private static class Interop
            {
                /// <summary>
                /// Relative path naming the architecture subfolder; the file name is the same for
                /// all four architectures, only the folder differs.
                /// </summary>
                const string DllName = @"x86\SQLiteUnicode.Win32.dll";

                [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
                public static extern int set_unicode_nocase_collation(
                    IntPtr db,
                    string language_code);

                [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
                public static extern int set_unicode_normalized_collation(
                    IntPtr db,
                    string language_code);

                [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
                public static extern int set_unicode_normalized_like(
                    IntPtr db,
                    string language_code);
            }

            /// <summary>
            /// Same argument order for all three: the connection's native handle first, then the
            /// language code, which defaults to null.
            /// </summary>
            public void EnableUnicodeNoCaseCollation(SQLiteConnection db, string language = null)
            {
                Interop.set_unicode_nocase_collation(GetDbPtr(db), language);
            }

            public void EnableUnicodeNormalizedCollation(SQLiteConnection db, string language = null)
            {
                Interop.set_unicode_normalized_collation(GetDbPtr(db), language);
            }

            public void EnableUnicodeNormalizedLike(SQLiteConnection db, string language = null)
            {
                Interop.set_unicode_normalized_like(GetDbPtr(db), language);
            }
        }

        /// <summary>
        /// Same as the x86 class except that the library is loaded from the x64 subfolder.
        /// </summary>
        private class SqliteUnicodeWinX64 : ISqliteUnicode
        {
            private static class Interop
            {
                /// <summary>
                /// Only this path differs from the x86 declarations; the function names and
                /// signatures are identical.
                /// </summary>
                const string DllName = @"x64\SQLiteUnicode.Win32.dll";

                [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
                public static extern int set_unicode_nocase_collation(
                    IntPtr db,
                    string language_code);

                [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
                public static extern int set_unicode_normalized_collation(
                    IntPtr db,
                    string language_code);

                [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
                public static extern int set_unicode_normalized_like(
                    IntPtr db,
                    string language_code);
            }

            /// <summary>
            /// Like every implementation here, each method is a single pass-through call with no
            /// state of its own, so repeated calls on one connection simply call the native
            /// function again.
            /// </summary>
            public void EnableUnicodeNoCaseCollation(SQLiteConnection db, string language = null)
            {
                Interop.set_unicode_nocase_collation(GetDbPtr(db), language);
            }

            public void EnableUnicodeNormalizedCollation(SQLiteConnection db, string language = null)
            {
                Interop.set_unicode_normalized_collation(GetDbPtr(db), language);
            }

            public void EnableUnicodeNormalizedLike(SQLiteConnection db, string language = null)
            {
                Interop.set_unicode_normalized_like(GetDbPtr(db), language);
            }
        }

        /// <summary>
        /// ARM implementation; its folder is named in upper case, matching the ARM folder
        /// SqlitePlatformWin32 uses.
        /// </summary>
        private class SqliteUnicodeWinARM : ISqliteUnicode
        {
            private static class Interop
            {
                /// <summary>
                /// 32-bit ARM library path.
                /// </summary>
                const string DllName = @"ARM\SQLiteUnicode.Win32.dll";

                [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
                public static extern int set_unicode_nocase_collation(
                    IntPtr db,
                    string language_code);

                [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
                public static extern int set_unicode_normalized_collation(
                    IntPtr db,
                    string language_code);

                [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
                public static extern int set_unicode_normalized_like(
                    IntPtr db,
                    string language_code);
            }

            public void EnableUnicodeNoCaseCollation(SQLiteConnection db, string language = null)
            {
                Interop.set_unicode_nocase_collation(GetDbPtr(db), language);
            }

            public void EnableUnicodeNormalizedCollation(SQLiteConnection db, string language = null)
            {
                Interop.set_unicode_normalized_collation(GetDbPtr(db), language);
            }

            public void EnableUnicodeNormalizedLike(SQLiteConnection db, string language = null)
            {
                Interop.set_unicode_normalized_like(GetDbPtr(db), language);
            }
        }

        /// <summary>
        /// ARM64 implementation, chosen only when the process itself runs as Arm64, so an x64
        /// process under emulation on ARM64 hardware loads the x64 library instead.
        /// </summary>
        private class SqliteUnicodeWinARM64 : ISqliteUnicode
        {
            private static class Interop
            {
                /// <summary>
                /// ARM64 subfolder path, matching the folder SqlitePlatformWin32 uses for the
                /// SQLite library on this architecture.
                /// </summary>
                const string DllName = @"ARM64\SQLiteUnicode.Win32.dll";

                [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
                public static extern int set_unicode_nocase_collation(
                    IntPtr db,
                    string language_code);

                [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
                public static extern int set_unicode_normalized_collation(
                    IntPtr db,
                    string language_code);

                [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
                public static extern int set_unicode_normalized_like(
                    IntPtr db,
                    string language_code);
            }

            public void EnableUnicodeNoCaseCollation(SQLiteConnection db, string language = null)
            {
                Interop.set_unicode_nocase_collation(GetDbPtr(db), language);
            }

            public void EnableUnicodeNormalizedCollation(SQLiteConnection db, string language = null)
            {
                Interop.set_unicode_normalized_collation(GetDbPtr(db), language);
            }

            /// <summary>
            /// Calls the ARM64 library's set_unicode_normalized_like with the connection handle and
            /// language, completing the three operations for this architecture.
            /// </summary>
            public void EnableUnicodeNormalizedLike(SQLiteConnection db, string language = null)
            {
                Interop.set_unicode_normalized_like(GetDbPtr(db), language);
            }
        }
    }
}
