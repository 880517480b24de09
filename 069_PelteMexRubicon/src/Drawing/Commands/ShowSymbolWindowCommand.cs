using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Shows a symbol in a window of its own over the page, or closes that window when SmartSym
    /// is null. SmartSym is the symbol's image with its rect in window coordinates; AtomId names
    /// the window.
    /// </summary>
    public class ShowSymbolWindowCommand : IAtomRendererCommand
    {
        public ShowSymbolWindowCommand(string atomId, ImageDrawShape smartSym)
        {
            AtomId = atomId;
            SmartSym = smartSym;
        }

        public string AtomId { get; }
        public ImageDrawShape SmartSym { get; }
    }
}
