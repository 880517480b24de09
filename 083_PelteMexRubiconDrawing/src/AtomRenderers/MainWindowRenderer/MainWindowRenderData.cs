using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.MainWindowRenderer
{
    /// <summary>
    /// The main window behind everything; CaretRect is the text caret, null while none shows.
    /// </summary>
    public class MainWindowRenderData : AtomRenderData
    {
        public RectDrawShape CaretRect { get; set; }
    }
}
