using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace Snap.Windows.WinUI.Common.Views.Editor.Symbols
{
    /// <summary>
    /// Written from its one caller: a row of the symbol picker's search mode list, showing the
    /// item it stands for.
    /// </summary>
    public sealed class SymbolSearchModeItemTemplate : UserControl
    {
        public SymbolSearchModeItemTemplate()
        {
            var text = new TextBlock();
            text.SetBinding(TextBlock.TextProperty, new Binding());
            Content = text;
        }
    }
}
