using System.Collections.Generic;

namespace PelteMex.Core
{
	/// <summary>
	/// A prompt to be spoken, built item by item from plain text, bookmarks, sound files, pauses
	/// and speech style switches. A new builder is empty (Length 0).
	/// </summary>
	public class MyPromptBuilder
	{
		private readonly List<MyPromptItem> _items = new List<MyPromptItem>();

		public MyPromptBuilder()
		{
		}

		/// <summary>
		/// A builder holding the items startIdx to endIdx (both included) of another one.
		/// </summary>
		public MyPromptBuilder(MyPromptBuilder source, int startIdx, int endIdx)
		{
			for (int i = startIdx; i <= endIdx; i++)
				_items.Add(source[i]);
		}

		public int Length => _items.Count;

		public MyPromptItem this[int index] => _items[index];

		/// <summary>
		/// The index of the first item of the type at or after startIdx; -1 when there is none.
		/// </summary>
		public int FindItemOfType(int startIdx, MyPromptItemType itemType)
		{
			for (int i = startIdx; i < _items.Count; i++)
			{
				if (_items[i].ItemType == itemType)
					return i;
			}
			return -1;
		}

		public void AppendText(string text)
		{
			_items.Add(new MyPromptItem(MyPromptItemType.Text, text, 0));
		}

		public void AppendBookmark(string name)
		{
			_items.Add(new MyPromptItem(MyPromptItemType.Bookmark, name, 0));
		}

		/// <summary>
		/// An embedded sound, by its media file id.
		/// </summary>
		public void AppendSound(string soundId)
		{
			_items.Add(new MyPromptItem(MyPromptItemType.SoundFile, soundId, 0));
		}

		/// <summary>
		/// A pause of the given length in milliseconds.
		/// </summary>
		public void AppendSilence(int milliseconds)
		{
			_items.Add(new MyPromptItem(MyPromptItemType.Silence, null, milliseconds));
		}

		public void AppendSpeechStyle(MyPromptItemType styleType, int value)
		{
			_items.Add(new MyPromptItem(styleType, null, value));
		}

		public void AppendSpeechStyle(MyPromptItemType styleType, string value)
		{
			_items.Add(new MyPromptItem(styleType, value, 0));
		}

		public void AppendSpeechEffect(string effect)
		{
			_items.Add(new MyPromptItem(MyPromptItemType.SpeechEffect, effect, 0));
		}

		/// <summary>
		/// A switch to the named speech context (or language) for the text that follows.
		/// </summary>
		public void AppendSpeechContext(string context)
		{
			_items.Add(new MyPromptItem(MyPromptItemType.SpeechContext, context, 0));
		}
	}
}
