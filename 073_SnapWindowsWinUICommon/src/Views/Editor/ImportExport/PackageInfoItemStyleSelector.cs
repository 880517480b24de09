/*
 * Chooses the container style for package info entries, pairing with the template selector:
 * message items get their own style, and everything else gets the default.
 */
namespace Snap.Windows.WinUI.Common.Views.Editor.ImportExport;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.ImportExport;

public class PackageInfoItemStyleSelector : StyleSelector
{
    public Style DefaultStyle { get; set; }

    public Style MessageItemStyle { get; set; }

    protected override Style SelectStyleCore(object item, DependencyObject container)
    {
        // A null item is not a MessagePackageInfoItem, so it also gets DefaultStyle.
        if (item is not MessagePackageInfoItem)
        {
            return this.DefaultStyle;
        }

        return this.MessageItemStyle;
    }
}
