using System.Drawing;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Pastes clones of the clipboard atoms so the first lands at the point the context menu was
    /// opened at (window coordinates, as ClipboardPaste takes it); the pasted atoms become the
    /// selection.
    /// </summary>
    public class PasteOp : Op
    {
        private readonly Point _menuPoint;

        public PasteOp(DesignMode designMode, Point menuPoint) : base(designMode)
        {
            _menuPoint = menuPoint;
        }

        public override string Name => "Paste";

        public override OpResult Execute()
        {
            if (!DesignMode.DesignMngr.ClipboardCanPaste())
            {
                return OpResult.Finished;
            }

            DesignMode.ClipboardPaste(new PointF(_menuPoint.X, _menuPoint.Y));

            // Only clones that found a parent were added, and each of those is selected.
            return DesignMode.SelectionList.Count > 0 ? OpResult.EndOp : OpResult.Finished;
        }
    }
}
