using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Utilities;

namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// A key-state event that also carries Key, Code and Repeat. Being a KeyStateEvent, it can feed
	/// the modifier tracker directly.
	/// </summary>
	public class KeyboardEvent : KeyStateEvent
	{
		/// <summary>
		/// The Key property.
		/// </summary>
		public string Key { get; set; }

		/// <summary>
		/// The Code property.
		/// </summary>
		public string Code { get; set; }

		/// <summary>
		/// The Repeat property.
		/// </summary>
		public bool Repeat { get; set; }

	}
}
