/*
 * Chooses a page list item's data template by runtime type: no-results stubs get
 * NoResultsTemplate, page infos get PageInfoTemplate, and anything else uses the base selector.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

public class PageInfoDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate PageInfoTemplate { get; set; }
    public DataTemplate NoResultsTemplate { get; set; }

    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
    {
        // The stub is checked first, so an item matching both types still gets the no-results
        // template.
        if (item is NoResultsPageInfoStub)
        {
            return NoResultsTemplate;
        }
        if (item is Core.Common.PageInfo)
        {
            return PageInfoTemplate;
        }

        return base.SelectTemplateCore(item, container);
    }
}
