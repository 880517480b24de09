/*
 * Chooses the item template for grid dimension entries: empty entries get the ghost template,
 * filled ones the existing template, and any other item falls back to the base selector.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet;
public class GridDimensionPickerDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate ExistingDataTemplate { get; set; }
    public DataTemplate GhostDataTemplate { get; set; }

    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
    {
        if (item is GridDimensionInfo dimensionInfo)
        {
            return dimensionInfo.IsEmpty ? GhostDataTemplate : ExistingDataTemplate;
        }

        return base.SelectTemplateCore(item, container);
    }
}
