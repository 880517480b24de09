namespace Briteza.Atlas.Interfaces
{
	/// <summary>
	/// One entry of the queue passed to IBritezaAtlasSoundManager.Speak. Type says how to read
	/// Value.
	/// </summary>
	public struct BritezaAtlasSoundItem
	{
		public BritezaAtlasSoundItem(BritezaAtlasSoundItemType type, string value)
		{
			Type = type;
			Value = value;
		}

		public BritezaAtlasSoundItemType Type { get; }

		public string Value { get; }
	}
}
