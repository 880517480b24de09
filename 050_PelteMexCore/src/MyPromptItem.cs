namespace PelteMex.Core
{
	/// <summary>
	/// One item of a prompt: its type and its value (the text, bookmark name or sound file id in
	/// TextValue; a number such as a pause length or a rate in IntValue).
	/// </summary>
	public class MyPromptItem
	{
		public MyPromptItem(MyPromptItemType itemType, string textValue, int intValue)
		{
			ItemType = itemType;
			TextValue = textValue;
			IntValue = intValue;
		}

		public MyPromptItemType ItemType { get; }
		public string TextValue { get; }
		public int IntValue { get; }
	}
}
