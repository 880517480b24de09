using System;

namespace Snap.Core
{
	/// <summary>
	/// Snap versions before the introduction of split models are simple numbers,
	/// after the split they are all <see cref="Version"/> objects.
	/// </summary>
	public static class SnapVersions
	{
		/// <summary>
		/// Parsed as major.minor integers, so 4.20 means minor 20 and counts as newer than 4.3.
		/// </summary>
		public static Version PageSetSchemaVersion = new Version("4.20");
		public static Version UserVersion = new Version("1.31");
		public static Version GlobalSettingsVersion = new Version("1.20");
	}
}
