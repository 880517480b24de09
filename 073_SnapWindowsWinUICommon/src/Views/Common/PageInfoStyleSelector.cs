/*
 * Chooses an item's style by runtime type in the same order as the template selector, so stubs and
 * page infos are styled apart.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

public class PageInfoStyleSelector : StyleSelector
{
    public Style PageInfoStyle { get; set; }
    public Style NoResultsStyle { get; set; }

    protected override Style SelectStyleCore(object item, DependencyObject container)
    {
        if (item is NoResultsPageInfoStub)
        {
            return NoResultsStyle;
        }
        if (item is Core.Common.PageInfo)
        {
            return PageInfoStyle;
        }

        // Items of neither type defer to the default style selection.
        return base.SelectStyleCore(item, container);
    }
}
