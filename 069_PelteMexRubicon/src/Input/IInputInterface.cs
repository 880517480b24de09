using System;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Utilities;

namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// Where the script side's keyboard, mouse and switch events enter a window host, and which
	/// input method that host runs.
	/// </summary>
	public interface IInputInterface
	{
		/// <summary>
		/// Called with the host's new input method (null for none) when it is replaced.
		/// </summary>
		Action<InputMethod> InputMethodChanged { get; set; }

		InputMethod CurrentInputMethod { get; }

		void KeyDown(KeyboardEvent e);
		void KeyUp(KeyboardEvent e);
		void MouseDown(MouseEvent e);
		void MouseDoubleClick(MouseEvent e);
		void MouseScrollWheel(MouseWheelEvent e);
		void MouseUp(MouseEvent e);
		void MouseMove(MouseEvent e);
		void SysButtonDown(SysButton e);
		void SysButtonUp(SysButton e);
		void UpdateKeyState(KeyStateEvent e);
	}
}
