namespace Snap.Core.Common {
	using System;
	using SQLite.Net;

	/// <summary>
	/// Extensions for <see cref="SQLite.Net.SQLiteConnection"/>.
	/// </summary>
	public static class SQLiteConnectionExtensions {
		/// <summary>
		/// Enables or disables foreign key constraint validation.
		/// </summary>
		/// <param name="instance">The <see cref="SQLite.Net.SQLiteConnection"/> instance to enable foreign key checking.</param>
		/// <param name="enabled">If <c>true</c>, foreign keys are checked enabled.</param>
		public static void SetForeignKeysEnabled(this SQLiteConnection instance, bool enabled) {
			// SQLite ignores a foreign_keys change while a transaction is open, so call this
			// outside one. legacy_alter_table is switched along with it; it decides whether ALTER
			// TABLE RENAME rewrites references to the renamed table elsewhere in the schema.
			if (enabled) {
				instance.Execute("PRAGMA foreign_keys = ON");
				instance.Execute("PRAGMA legacy_alter_table = OFF");
			}
			else {
				instance.Execute("PRAGMA foreign_keys = OFF");
				instance.Execute("PRAGMA legacy_alter_table = ON");
			}
		}

		/// <summary>
		/// Gets the version of native Sqlite library in the underlying platform's API as a <see cref="Version"/>.
		/// </summary>
		/// <param name="instance">The <see cref="SQLite.Net.SQLiteConnection"/> instance to get the version for.</param>
		/// <returns>The version of native Sqlite library.</returns>
		public static Version GetSqliteVersion(this SQLiteConnection instance) {
			var libVersionNumber = instance.Platform.SQLiteApi.LibVersionNumber();
			// The native number is major*1000000 + minor*1000 + build, so 1002003 gives 1.2.3.
			var major = libVersionNumber / 1000000;
			var minor = (libVersionNumber - (major * 1000000)) / 1000;
			var build = libVersionNumber - (major * 1000000) - (minor * 1000);
			return new Version(major, minor, build);
		}
	}
}
