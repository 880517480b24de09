/*
 * Code-behind for a page that lists audio output devices: picking one writes its Id to the view
 * model's Value and clears the selection, with the handler attached in the constructor and
 * detached on dispose.
 */
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class AudioOutputDevicePickerView : EditorPage
{

    public AudioOutputDevicePickerView()
    {
        InitializeComponent();
        AudioOutputDeviceList.SelectionChanged += ListViewSelectionChanged;
    }

    public AudioOutputDevicePickerViewModel ViewModel => (AudioOutputDevicePickerViewModel)DataContext;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            AudioOutputDeviceList.SelectionChanged -= ListViewSelectionChanged;
        }

        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Resetting SelectedIndex below raises SelectionChanged again with no selected item, and
        // this check ends that pass.
        if (AudioOutputDeviceList.SelectedItem is not AudioOutputDeviceInfo selectedDevice)
        {
            return;
        }
        ViewModel.Value = selectedDevice.Id;
        // Clearing the selection lets the same device be picked again.
        AudioOutputDeviceList.SelectedIndex = -1;
    }

}
