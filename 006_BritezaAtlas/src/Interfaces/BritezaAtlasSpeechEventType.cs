/*
 * Progress kinds Start (0), Mark, Bookmark and End, reported through BritezaAtlasSpeechEvent
 * callbacks.
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasSpeechEventType
	{
		Start = 0,
		Mark,
		Bookmark,
		End
	}
}
