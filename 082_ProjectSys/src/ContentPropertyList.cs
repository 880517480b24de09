using System;
using System.Collections.Generic;
using System.IO;

namespace ProjectSys
{
	/// <summary>
	/// The property/value metadata of a project (its RootProject.Properties), copied into the
	/// project cache. A property that was never set reads as an empty string. Categories are one
	/// comma-separated property of backslash paths ("Games\Cards,Math").
	/// </summary>
	public class ContentPropertyList
	{
		/// <summary>
		/// The properties a project carries.
		/// </summary>
		public enum Type
		{
			Target,
			CreatedAt,
			CreatedBy,
			CreatedWith,
			ModifiedAt,
			ModifiedWith,
			Description,
			DeveloperKey,
			Tags,
			Author,
			Category,
			Categories,
			ProjectFileType,
			ProjectOpenAction,
			ProjectOpenActionWhen,
			ProjectOpenPage,
			HelpText,
			ProjectOwner,
			ProjectSku,
			Version,
			FromVersion,
			FromFile,
			NonAccessible,
			ContentVersion,
			ContentType,
			ProductId,
			ProductUrl,
			HasCompletion,
			HasScore,
			HasPerfEvents,
			EmbedSymbols,
			SmallPageThumbnails
		}

		private readonly Dictionary<Type, string> _values = new Dictionary<Type, string>();

		/// <summary>
		/// The property's value; empty when it is not set. Setting null clears it.
		/// </summary>
		public string this[Type type]
		{
			get { return _values.TryGetValue(type, out string value) ? value : string.Empty; }
			set
			{
				if (value == null)
					_values.Remove(type);
				else
					_values[type] = value;
			}
		}

		/// <summary>
		/// The categories of the Category property, empty ones left out; an empty array when it
		/// has none.
		/// </summary>
		public string[] GetCategories()
		{
			return this[Type.Category].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public ContentPropertyList Clone()
		{
			ContentPropertyList clone = new ContentPropertyList();
			foreach (KeyValuePair<Type, string> pair in _values)
				clone._values[pair.Key] = pair.Value;
			return clone;
		}

		/// <summary>
		/// Writes the set properties as a count and name/value pairs, the form Load reads.
		/// </summary>
		public bool Save(BinaryWriter writer)
		{
			writer.Write(_values.Count);
			foreach (KeyValuePair<Type, string> pair in _values)
			{
				writer.Write(pair.Key.ToString());
				writer.Write(pair.Value);
			}
			return true;
		}

		/// <summary>
		/// Reads what Save writes in place of the properties held; names of no known property are
		/// skipped.
		/// </summary>
		public bool Load(BinaryReader reader)
		{
			_values.Clear();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string name = reader.ReadString();
				string value = reader.ReadString();
				if (Enum.TryParse(name, out Type type))
					_values[type] = value;
			}
			return true;
		}
	}
}
