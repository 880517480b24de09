/*
 * Editor page whose list acts as a one-shot picker. Each selection is passed to the view model,
 * and the list selection is then cleared.
 */
using System;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public sealed partial class GroupedEnumPickerView : EditorPage
    {
        public GroupedEnumPickerView()
        {
            InitializeComponent();
            ListView.SelectionChanged += ListViewSelectionChanged;
        }

        public GroupedEnumPickerViewModel ViewModel => (GroupedEnumPickerViewModel)DataContext;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ListView.SelectionChanged -= ListViewSelectionChanged;
            }

            base.Dispose(disposing);
        }
        
        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(ListView.SelectedItem is EnumItem<Enum> item)
                ViewModel.SelectedItem = item;
            // Clearing the selection lets the same item be picked again. The SelectionChanged it
            // raises has no selected item, so the type check above ignores it.
            ListView.SelectedIndex = -1;
        }
    }
}
