/*
 * Picks a WinUI data template for each search list item, choosing by whether a ButtonItem carries
 * a result.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Search;

namespace Snap.Windows.WinUI.Common.Views.Search;

public class ButtonSearchDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate StandardTemplate { get; set; }
    public DataTemplate NoResultsTemplate { get; set; }

    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
    {
        if (item is ButtonItem btnItem)
        {
            // A null Result selects NoResultsTemplate, and any non-null Result selects
            // StandardTemplate.
            if (btnItem.Result != null)
            {
                return StandardTemplate;
            }
            return NoResultsTemplate;
        }
        // Items that are not ButtonItem instances are left to the base selector.
        return base.SelectTemplateCore(item, container);
    }
}
