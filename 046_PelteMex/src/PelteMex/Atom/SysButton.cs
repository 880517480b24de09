namespace PelteMex.Atom
{
    /// <summary>
    /// Buttons of the system (switches and editing commands) rather than of a page.
    /// </summary>
    public enum SysButton
    {
        ScanSelect1,
        ScanSelect2,
        NextButton,
        PreviousButton,
        Undo,
        Redo,
        SelectAll,
        DeselectAll,
        SnapToGrid,
        CenterPosition,
        ApplyToPage,
        AlignLeft,
        AlignRight,
        AlignTop,
        AlignBottom,
        AlignHCenter,
        AlignVCenter
    }
}
