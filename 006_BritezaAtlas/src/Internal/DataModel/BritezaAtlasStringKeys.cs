/*
 * Holds the string keys handed to the notification and translation services.
 * BritezaAtlasVideoPlayerCommander shows VideoFailedToPlayKey when playback fails.
 */
namespace Briteza.Atlas.Internal.DataModel
{
	internal static class BritezaAtlasStringKeys
	{
		public const string NotSupportedKey = "Atlas_notSupported";
		public const string ActionNotSupportedKey = "Atlas_actionNotSupported";
		public const string ActionNotSupportedFormatKey = "Atlas_actionNotSupportedFormat";
		public const string VideoFailedToPlayKey = "Atlas_videoFailedToPlay";
		public const string GenericCancelKey = "Atlas_cancel";
	}
}
