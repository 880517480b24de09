using System.Collections.Generic;
using System.Drawing;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.AppManager
{
    public abstract partial class MainWindowHostBase
    {
        /// <summary>
        /// Draws the window into MainDC and hands back the render data of its atoms, parents before
        /// children: of those in the area waiting to be redrawn, or of all when all is set. The
        /// area then no longer waits. Null while the host has no window or device context.
        /// </summary>
        public List<AtomRenderData> Update(bool all)
        {
            if (MainWindow == null || MainDC == null)
                return null;

            var area = all ? AtomDC.InvalidateAll : _invalidateRect;
            _invalidateRect = Rectangle.Empty;

            MainDC.Resize(MainWindow.BoundingBox.Size);
            MainDC.StartNewRenderCycle(area);
            MainWindow.Draw(MainDC);
            return MainDC.GetRenderUpdates();
        }
    }
}
