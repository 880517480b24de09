using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.Atom
{
    /// <summary>
    /// The platform's scan menu: it shows and highlights the menu items and reports the action the
    /// user picks.
    /// </summary>
    public interface IScanningHelper
    {
        event ScanActionHandler OnScanAction;
        InputMethodScanning.ScanMenuItem GetMenuItem(InputMethodScanning.ScanAction action);
        void ShowMenu(List<InputMethodScanning.ScanMenuItem> menuItems, int x, int y);
        void HighlightMenuItem(InputMethodScanning.ScanMenuItem menuItem, bool highlight, HighlightStyle style, Color color, bool zoom);
    }
}
