/*
 * Turns a list into a menu of sub-editors. Picking an item whose Tag is set asks the view model to
 * open that sub-editor, and the item is then deselected. The constructor passes the view model to
 * a DataContextHandler, and Dispose detaches the selection handler and disposes that handler.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Snap.Core.ViewModels.Editor.Button.Content;
using System;
using System.ComponentModel;
using System.Linq;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button.Content;

public sealed partial class PredictorButtonEditorView : UserControl, IDisposable, IDataContextHandlerOwner
{
    public PredictorButtonEditorView(
        PredictorButtonEditorViewModel viewModel)
    {
        InitializeComponent();

        ListView.SelectionChanged +=
            ListViewSelectionChanged;

        DataContextHandler = new DataContextHandler(this,
            viewModel);
    }

    public PredictorButtonEditorViewModel? ViewModel =>
        (PredictorButtonEditorViewModel?)DataContext;

    public DataContextHandler DataContextHandler
    {
        get;
    }

    public void HandleNewDataContext()
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            ListView.SelectionChanged -=
                ListViewSelectionChanged;

            DataContextHandler?.Dispose();
        }
    }

    private void ListViewSelectionChanged(object sender,
        SelectionChangedEventArgs e)
    {
        // Only the first added item counts, and nothing happens when no ListViewItem was added.
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem
            selectedItem)
        {
            return;
        }

        if (selectedItem.Tag is not null)
        {
            // The Tag is unboxed straight to the sub-editor type.
            ViewModel!.ShowSubEditor((PredictorButtonEditorSubEditorType)selectedItem.Tag);
        }

        // Deselecting lets the same item be picked again later.
        selectedItem.IsSelected = false;
    }
}
