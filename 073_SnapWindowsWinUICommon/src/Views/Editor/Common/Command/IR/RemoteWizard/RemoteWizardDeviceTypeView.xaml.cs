/*
 * Code-behind that records which device type the user clicks: the constructor hooks the list's
 * item-click event, each click stores the clicked item in the view model, and disposal unhooks the
 * handler.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteWizard;
using Briteza.IrAbstractionComponent.SignalLookup;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR.RemoteWizard;

public sealed partial class RemoteWizardDeviceTypeView
{
    public RemoteWizardDeviceTypeView()
    {
        InitializeComponent();
        // Detached again in UnconventionalDispose when disposing is true.
        DeviceTypeList.ItemClick += DeviceTypeList_OnItemClick;
    }

    /// <summary>
    /// The cast throws if DataContext holds another type.
    /// </summary>
    public RemoteWizardDeviceTypeViewModel ViewModel => 
        (RemoteWizardDeviceTypeViewModel) DataContext;

    protected override void UnconventionalDispose(bool disposing)
    {
        if (disposing)
        {
            DeviceTypeList.ItemClick -= DeviceTypeList_OnItemClick;
        }

        base.UnconventionalDispose(disposing);
    }

    private void DeviceTypeList_OnItemClick(object sender, ItemClickEventArgs e)
    {
        // Each click overwrites ReturnInfo; an item not implementing IDeviceType throws
        // InvalidCastException.
        ViewModel.ReturnInfo = (IDeviceType) e.ClickedItem;
    }
}
