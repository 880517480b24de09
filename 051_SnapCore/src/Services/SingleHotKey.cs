/*
 * Binds one key-and-modifier combination to an action that runs when the hot key fires. A null
 * action does nothing.
 */
using System;

namespace Snap.Core.Services
{
	public class SingleHotKey : SingleHotKeyHandler
	{
		private readonly Action _handler;

		public SingleHotKey(KeyCode key, KeyModifier modifiers, Action handler)
			: base(key, modifiers)
		{
			_handler = handler;
		}

		protected override void HandleHotKey()
		{
			_handler?.Invoke();
		}
	}
}
