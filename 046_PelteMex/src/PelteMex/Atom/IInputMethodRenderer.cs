using System.Collections.Generic;

namespace PelteMex.Atom
{
    /// <summary>
    /// Draws an input method's highlight over the window's screen model (supplied by the platform).
    /// </summary>
    public interface IInputMethodRenderer
    {
        void Draw(MainWindow mainWindow, HighlightInfo highlightInfo, List<IScreenModelItem> screenModel);
    }
}
