using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using static AtlasCore.Base.RubiconRefactorInterfaces.KeyState;

namespace PelteMex.AppManager
{
    /// <summary>
    /// The zoom tool: a left click zooms the current page in by DesignMode.SCALE_INC, a right
    /// click or one with Alt held zooms it out, as the wheel does; the scale stays between
    /// DesignMode.MIN_ZOOM and MAX_ZOOM. The tool stays until another is picked or Escape ends it.
    /// </summary>
    public class ZoomOp : UiOp
    {
        public ZoomOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Zoom";

        public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
        {
            bool zoomIn = (e.Button & MouseButtons.Left) != 0 && (ModifierKeys & Keys.Alt) != Keys.Alt;
            ZoomBy(zoomIn ? DesignMode.SCALE_INC : -DesignMode.SCALE_INC);
            return OpResult.Continue;
        }

        public override OpResult OnMouseWheel(MouseEventArgs e, ref IOp newOp)
        {
            if (e.Delta != 0)
                ZoomBy(e.Delta > 0 ? DesignMode.SCALE_INC : -DesignMode.SCALE_INC);
            return OpResult.Continue;
        }

        private void ZoomBy(float step)
        {
            var page = DesignMode.Owner.MainWindow.CurrentPage;
            if (page == null)
                return;

            float zoom = page.Scale.X + step;
            if (zoom < DesignMode.MIN_ZOOM)
                zoom = DesignMode.MIN_ZOOM;
            if (zoom > DesignMode.MAX_ZOOM)
                zoom = DesignMode.MAX_ZOOM;

            // At a limit there is nothing to change.
            if (zoom != page.Scale.X)
                DesignMode.Zoom(zoom);
        }
    }
}
