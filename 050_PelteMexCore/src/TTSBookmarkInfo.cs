namespace PelteMex.Core
{
	/// <summary>
	/// Carries the callback that a spoken text's bookmarks (start, marks, end) are reported to.
	/// </summary>
	public class TTSBookmarkInfo
	{
		public TTSBookmarkCallback Callback { get; set; }
	}
}
