/*
 * Passes each picked list entry to the view model's SelectedItem, then clears the list's selection
 * so the same entry can be picked again.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Snap.Core.Models;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Common;
using Snap.Core.ViewModels.Editor.Symbols;
using Briteza.AudioOutputDevices;
using Windows.Graphics;
using Windows.UI.Popups;
using WinRT;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class EnumPickerView : EditorPage
{
    public EnumPickerView()
    {
        this.InitializeComponent();
        ListView.SelectionChanged += ListViewSelectionChanged;
    }

    /// <summary>
    /// DataContext must already be an EnumPickerViewModel before any selection arrives, or the cast
    /// fails.
    /// </summary>
    public EnumPickerViewModel ViewModel => (EnumPickerViewModel)this.DataContext;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Detaching here pairs with the subscription made in the constructor.
            ListView.SelectionChanged -= ListViewSelectionChanged;
        }

        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
    {
        // Clearing the selection below raises this handler again with no selected item, which this
        // type test skips.
        if (ListView.SelectedItem is EnumItem<Enum> enumItem)
        {
            ViewModel.SelectedItem = enumItem;
        }
        // prepare for reselect
        ListView.SelectedIndex = -1;
    }


}
