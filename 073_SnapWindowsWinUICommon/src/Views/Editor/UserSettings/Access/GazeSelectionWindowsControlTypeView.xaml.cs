/*
 * Editor page that lets the user pick a Windows control type from a list and hands each pick to
 * its view model. The handler is attached in the constructor and detached on managed disposal.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access
{
    public partial class GazeSelectionWindowsControlTypeView : EditorPage
    {
        /// <summary>
        /// Casts DataContext on every access, so it fails if the DataContext is not this view model
        /// type.
        /// </summary>
        public GazeSelectionWindowsControlTypeViewModel ViewModel => (GazeSelectionWindowsControlTypeViewModel)DataContext;

        public GazeSelectionWindowsControlTypeView()
        {
            this.InitializeComponent();
            WindowsControlTypeList.SelectionChanged += WindowsControlTypeListSelectionChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                WindowsControlTypeList.SelectionChanged -= WindowsControlTypeListSelectionChanged;
            }

            base.Dispose(disposing);
        }

        private void WindowsControlTypeListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (WindowsControlTypeList.SelectedItem is not WindowsControlTypeInfo selection)
            {
                return;
            }

            ViewModel.WindowControlType = selection;
            // Clearing the selection lets the same item be picked again. It also raises
            // SelectionChanged with no selected item, which the type check above ignores.
            WindowsControlTypeList.SelectedIndex = -1;
        }
    }
}
