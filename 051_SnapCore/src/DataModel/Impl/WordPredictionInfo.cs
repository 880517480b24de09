/*
 * Bundles history, context and separator strings into one read-only value, set once by the
 * constructor.
 */
using System;

namespace Snap.Core.DataModel.Impl
{
	public struct WordPredictionInfo
	{
		/// <summary>
		/// All three strings are String.Empty here, not null.
		/// </summary>
		public static WordPredictionInfo Empty { get; } = new WordPredictionInfo(String.Empty, String.Empty,
			String.Empty);

		public WordPredictionInfo(string history, string context, string separator)
		{
			History = history;
			Context = context;
			Separator = separator;
		}

		public string History { get; }
		public string Context { get; }
		public string Separator { get; }
	}
}
