using System;
using System.Drawing;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.AppManager
{
    /// <summary>
    /// The pan tool: a drag moves the pages with the mouse, by setting the main window's Scroll
    /// (how far the pages are scrolled, in window coordinates). The tool stays until another is
    /// picked or Escape ends it.
    /// </summary>
    public class PanOp : UiOp
    {
        private bool _pressed;
        private Point _downPage;
        private Point _startScroll;

        public PanOp(DesignMode designMode) : base(designMode)
        {
        }

        public override string Name => "Pan";

        public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
        {
            if ((e.Button & MouseButtons.Left) == 0 || DesignMode.Owner.MainWindow.CurrentPage == null)
                return OpResult.Continue;

            _pressed = true;
            _downPage = e.Location;
            _startScroll = DesignMode.Owner.MainWindow.Scroll;
            return OpResult.Continue;
        }

        public override OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp)
        {
            var mainWindow = DesignMode.Owner.MainWindow;
            if (!_pressed || mainWindow.CurrentPage == null)
                return OpResult.Continue;

            // The drag in page units, scaled to the window's.
            var offset = new PointF(e.X - _downPage.X, e.Y - _downPage.Y);
            DesignMode.ScalePageToScreen(ref offset);
            mainWindow.Scroll = new Point(_startScroll.X - (int)Math.Round(offset.X), _startScroll.Y - (int)Math.Round(offset.Y));
            mainWindow.Invalidate();
            DesignMode.SelectionsUpdate();
            return OpResult.Continue;
        }

        public override OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp)
        {
            _pressed = false;
            return OpResult.Continue;
        }

        public override void Cancel(OpCancelReason reason)
        {
            _pressed = false;
        }
    }
}
