/*
 * Shows a list of layouts as an editor page. Picking one copies it to the view model's
 * EffectiveSmartSymLayout and clears the list selection, so the same item can be picked again. On
 * load the first item gets top and bottom borders, and Dispose removes the handler added in the
 * constructor.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Button;

using Common = Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button
{
    public sealed partial class SmartSymLayoutPickerView : global::Snap.Windows.WinUI.Common.Views.Common.EditorPage
    {
        public SmartSymLayoutPickerView()
        {
            this.InitializeComponent();
            this.SmartSymLayoutPickerList.SelectionChanged += this.ListViewSelectionChanged;
        }

        public new SmartSymLayoutPickerViewModel ViewModel => (SmartSymLayoutPickerViewModel)this.DataContext;

        private void ListViewSelectionChanged(
            object sender,
            Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (this.SmartSymLayoutPickerList.SelectedItem is EnumItem<SmartSymLayout> selectedLayout)
            {
                this.ViewModel.EffectiveSmartSymLayout = selectedLayout;
            }

            // Clearing the selection calls this handler again with nothing selected, so the
            // pattern match fails and nothing is assigned.
            this.SmartSymLayoutPickerList.SelectedIndex = -1;
        }

        protected override void OnLoaded(object? sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            // If the list is empty or the first container has not been created yet, no border is
            // set.
            if (this.SmartSymLayoutPickerList.ContainerFromIndex(0) is Microsoft.UI.Xaml.Controls.ListViewItem listViewItem)
            {
                listViewItem.BorderThickness = new Microsoft.UI.Xaml.Thickness(0, 1, 0, 1);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SmartSymLayoutPickerList.SelectionChanged -= this.ListViewSelectionChanged;
            }

            base.Dispose(disposing);
        }
    }
}
