/*
 * Picks the data template for a symbol set picker item from its Type, using three settable
 * templates. Items that are not SymbolSetPickerItemInfoBase, or whose Type matches none of the
 * three cases, fall back to the base selector.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.Symbols;

namespace Snap.Windows.WinUI.Common.Views.Editor.SystemSettings;

public class SymbolSetPickerDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate InstalledDataTemplate { get; set; }

    public DataTemplate DownloadableDataTemplate { get; set; }

    public DataTemplate MessageDataTemplate { get; set; }

    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
    {
        if (item is SymbolSetPickerItemInfoBase symbolSetItem)
        {
            // A template property left unset makes its matching case return null.
            return symbolSetItem.Type switch
            {
                SymbolSetItemPickerType.Installed => InstalledDataTemplate,
                SymbolSetItemPickerType.Downloadable => DownloadableDataTemplate,
                SymbolSetItemPickerType.Message => MessageDataTemplate,
                _ => base.SelectTemplateCore(item, container)
            };
        }

        return base.SelectTemplateCore(item, container);
    }
}
