/*
 * Chooses the item template for a WinUI items control, giving NewUserWizardShowGridSizesToggleItem
 * instances ToggleItemTemplate and every other item DefaultTemplate.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public class GridSizeItemDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate DefaultTemplate { get; set; }

    public DataTemplate ToggleItemTemplate { get; set; }

    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
    {
        // A null item fails this type test, so it also receives DefaultTemplate.
        if (item is NewUserWizardShowGridSizesToggleItem)
        {
            return ToggleItemTemplate;
        }

        return DefaultTemplate;
    }
}
