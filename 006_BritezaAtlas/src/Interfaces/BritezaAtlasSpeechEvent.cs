namespace Briteza.Atlas.Interfaces
{
	/// <summary>
	/// Progress callback passed to IBritezaAtlasSoundManager.Speak.
	/// </summary>
	public delegate void BritezaAtlasSpeechEvent(BritezaAtlasSpeechEventType type, string bookmarkName);
}
