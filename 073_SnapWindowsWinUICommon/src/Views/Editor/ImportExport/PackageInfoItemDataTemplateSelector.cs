/*
 * Chooses the item template for package info entries: message items get their own template, and
 * every other item gets the default one.
 */
namespace Snap.Windows.WinUI.Common.Views.Editor.ImportExport;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.ImportExport;

public class PackageInfoItemDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate DefaultTemplate { get; set; }

    public DataTemplate MessageItemTemplate { get; set; }

    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
    {
        // A null item or any item that is not a message falls through to DefaultTemplate.
        if (item is MessagePackageInfoItem)
        {
            return this.MessageItemTemplate;
        }

        return this.DefaultTemplate;
    }
}
