/*
 * Holds a matched button's id, its highlight set and a hidden flag; only the hidden flag can
 * change after construction.
 */
namespace Snap.Core.DataModel.SearchEngine;

public class ButtonSearchResult
{
    public ButtonSearchResult(int targetButtonId, IButtonHighlightSet highlights, bool isHidden)
    {
        TargetButtonId = targetButtonId;
        Highlights = highlights;
        IsHidden = isHidden;
    }

    public int TargetButtonId { get; }

    public IButtonHighlightSet Highlights { get; }

    public bool IsHidden { get; set; }
}
