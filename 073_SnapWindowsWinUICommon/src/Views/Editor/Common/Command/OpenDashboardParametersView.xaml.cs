/*
 * Code-behind for an EditorPage: its constructor loads the XAML, and its ViewModel property gives
 * typed access to the DataContext.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.Atlas;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command
{
    public sealed partial class OpenDashboardParametersView : EditorPage
    {
        public OpenDashboardParametersView()
        {
            this.InitializeComponent();
        }



        /// <summary>
        /// Recasts DataContext on every read, so it follows DataContext changes; a DataContext of
        /// another type throws, and a null one returns null.
        /// </summary>
        public Snap.Core.ViewModels.Editor.Common.Command.OpenDashboardParametersViewModel ViewModel
        {
            get { return (Snap.Core.ViewModels.Editor.Common.Command.OpenDashboardParametersViewModel)this.DataContext; }
        }
    }
}
