namespace Briteza.Atlas.Interfaces
{
	/// <summary>
	/// Says whether BritezaAtlasSoundItem.Value holds text or a sound file.
	/// </summary>
	public enum BritezaAtlasSoundItemType
	{
		Text,
		SoundFile
	}
}
