/*
 * Active scan group editor tool; None is the zero default.
 */
namespace Snap.Core.ViewModels.ScanGroupEditor
{
    public enum ScanGroupEditorTool
    {
        None,
        Draw,
        Erase
    }
}
