namespace PelteMex.AppManager
{
    /// <summary>
    /// The frame drawn round a selected atom: the first selection is marked apart from the others,
    /// and sizable atoms get resize handles. None while editing in place.
    /// </summary>
    public enum SelectionFrameStyle
    {
        None,
        FirstSelection,
        FirstSelectionResize,
        Selection,
        SelectionResize
    }
}
