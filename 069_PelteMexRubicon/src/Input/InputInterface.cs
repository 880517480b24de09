/*
 * Relays keyboard, mouse, wheel and system-button events to the host's current InputHandler, after
 * converting them to event args. Most key and mouse events first update the matching state
 * tracker, so modifier and button state is current when the handler runs. The host's input-method
 * changes are passed on through the settable InputMethodChanged action.
 */
using System;
using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.Utilities;
using PelteMex.Common.Extensions;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Input.DragHandlers;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// Forwards each event to whatever InputHandler the host exposes at the time of the call. A
	/// host with no handler drops the event.
	/// </summary>
	[RubiconObjectProxyable]
    public class InputInterface : IInputInterface
    {
		private readonly IKeyboardStateTracker _keyboardStateTracker;
		private readonly IMouseStateTracker _mouseStateTracker;
		private readonly IEnumerable<IDragItemHandler> _dragItemHandlers;

        /// <summary>
        /// Subscribes to the host's InputMethodChanged at once, so the host must not be null here.
        /// </summary>
        public InputInterface(MainWindowHostBase mainWindowHost, IKeyboardStateTracker keyboardStateTracker, IMouseStateTracker mouseStateTracker, IEnumerable<IDragItemHandler> dragItemHandlers)
        {
			_keyboardStateTracker = keyboardStateTracker;
			_mouseStateTracker = mouseStateTracker;
			_dragItemHandlers = dragItemHandlers;
			_mainWindowHost = mainWindowHost;

			_mainWindowHost.InputMethodChanged += HandleInputMethodChanged;
		}


		public Action<InputMethod> InputMethodChanged { get; set; }

		/// <summary>
		/// The tracker is updated before forwarding, so the handler sees the modifiers from this
		/// event. A single KeyDown can raise OnKeyDown and then OnKeyPress.
		/// </summary>
		public void KeyDown(KeyboardEvent e)
        {
            _keyboardStateTracker.Update(e);

            // The handler is read fresh on every call, so a handler swapped on the host takes
            // effect at once. If it is null, the event is dropped.
            _mainWindowHost.InputHandler?.OnKeyDown(KeyboardEventConverter.ToEventArgs(e));

            // When the converter returns null, no key press is raised and only OnKeyDown is sent.
            var keyPressEventArgs = KeyboardEventConverter.ToKeyPressEventArgs(e);
            if (keyPressEventArgs != null)
            {
                _mainWindowHost.InputHandler?.OnKeyPress(keyPressEventArgs);
            }
        }

        public void KeyUp(KeyboardEvent e)
        {
            _keyboardStateTracker.Update(e);
            _mainWindowHost.InputHandler?.OnKeyUp(KeyboardEventConverter.ToEventArgs(e));
        }

        public void MouseDown(MouseEvent e)
        {
			_keyboardStateTracker.Update(e);
			_mainWindowHost?.InputHandler?.OnMouseDown(MouseEventConverter.ToEventArgs(e, true));
        }
		public void MouseDoubleClick(MouseEvent e)
		{
			_mainWindowHost?.InputHandler?.OnMouseDoubleClick(MouseEventConverter.ToEventArgs(e, true));
		}
		public void MouseScrollWheel(MouseWheelEvent e)
		{
			_mainWindowHost?.InputHandler?.OnMouseWheel(MouseEventConverter.ToEventArgs(e, false));
		}

		public void MouseUp(MouseEvent e)
        {
			_mouseStateTracker.Update(e);
			_mainWindowHost?.InputHandler?.OnMouseUp(MouseEventConverter.ToEventArgs(e, true));
        }

		public void MouseMove(MouseEvent e)
		{
			_mouseStateTracker.Update(e);

			_mainWindowHost?.InputHandler?.OnMouseMove(MouseEventConverter.ToEventArgs(e, false));
		}

		public void SysButtonDown(SysButton e)
		{
			_mainWindowHost.InputHandler?.OnSysButtonDown(e);
		}

		public void SysButtonUp(SysButton e)
		{
			_mainWindowHost.InputHandler?.OnSysButtonUp(e);
		}

		/// <summary>
		/// Read through from the host on each access, so it follows the host's current input
		/// method.
		/// </summary>
		public InputMethod CurrentInputMethod => _mainWindowHost?.CurrentInputMethod;

		/// <summary>
		/// Refreshes the tracked modifier state without forwarding anything to the handler.
		/// </summary>
		public void UpdateKeyState(KeyStateEvent e)
		{
			_keyboardStateTracker.Update(e);
		}

		/// <summary>
		/// Every handler sees the item and writes into one shared DataObjectHelper, and the loop
		/// doesn't stop at the first match. The callback runs once, only if at least one handler
		/// returned true.
		/// </summary>
		private void HandleDragEvent(MouseEvent e, DragItem dragItem, DragEventType type, Action<DragEventArgs> inputHandler)
		{
			var dataObject = new DataObjectHelper();
			var found = false;

			foreach (var dragItemHandler in _dragItemHandlers)
			{
				if (dragItemHandler.ProcessDragItem(dragItem, type, dataObject))
				{
                    found = true;
                }
			}

			if (found)
			{
				inputHandler(DragEventConverter.ToEventArgs(e, dataObject));
			}
		}
		/// <summary>
		/// Re-raises the host's change to whoever set InputMethodChanged. If none is set, the
		/// change is ignored.
		/// </summary>
		private void HandleInputMethodChanged(InputMethod method)
		{
			InputMethodChanged?.Invoke(method);
		}
		private MainWindowHostBase _mainWindowHost;
	}
}
