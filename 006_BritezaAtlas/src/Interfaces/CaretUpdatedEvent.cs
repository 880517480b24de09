using Briteza.Atlas.Types;

namespace Briteza.Atlas.Interfaces
{
	/// <summary>
	/// Signature of IBritezaAtlasTextCaretService.CaretUpdated, carrying the caret's visibility and
	/// bounds.
	/// </summary>
	public delegate void CaretUpdatedEvent(bool visible, BritezaAtlasRect rect);
}
