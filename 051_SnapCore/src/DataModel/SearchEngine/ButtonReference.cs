/*
 * Identifies a button by its own id together with the id of the page it sits on.
 */
namespace Snap.Core.DataModel.SearchEngine;

public struct ButtonReference
{
    public ButtonReference(int buttonId, int pageId)
    {
        ButtonId = buttonId;
        PageId = pageId;
    }
        
    public int ButtonId { get; }
        
    public int PageId { get; }
}
