/*
 * Shows a caret with bounds and color, hides it, and exposes its visibility, rectangle and a
 * CaretUpdated event carrying both.
 */
using Briteza.Atlas.Types;

namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasTextCaretService
	{
		event CaretUpdatedEvent CaretUpdated;

		bool Visible { get; }

		BritezaAtlasRect Rect { get; }

		void ShowTextCaret(BritezaAtlasRect caretRect, BritezaAtlasColor color);

		void HideTextCaret();
	}
}
