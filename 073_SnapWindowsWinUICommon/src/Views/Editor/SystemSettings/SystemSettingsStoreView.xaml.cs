/*
 * Code-behind for a WinUI editor page that builds its XAML-declared controls and exposes its
 * DataContext as a typed SystemSettingsStoreViewModel.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.ViewModels.Editor.SystemSettings;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.SystemSettings
{
    public sealed partial class SystemSettingsStoreView : EditorPage
    {
        public SystemSettingsStoreView()
        {
            // Creates the controls declared in the page's XAML, so named elements are null before
            // this call.
            this.InitializeComponent();
        }

        /// <summary>
        /// Casts on every read: it throws InvalidCastException if DataContext holds another type,
        /// and returns null while DataContext is unset.
        /// </summary>
        public SystemSettingsStoreViewModel ViewModel => (SystemSettingsStoreViewModel)this.DataContext;
    }
}
