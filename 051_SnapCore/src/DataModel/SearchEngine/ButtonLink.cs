/*
 * Immutable pairing of a button reference with the id of the page that button links to.
 */
namespace Snap.Core.DataModel.SearchEngine;

public readonly struct ButtonLink
{
    public ButtonLink(ButtonReference buttonReference, int linkedPageId)
    {
        ButtonReference = buttonReference;
        LinkedPageId = linkedPageId;
    }

    public ButtonReference ButtonReference { get; }

    public int LinkedPageId { get; }
}
