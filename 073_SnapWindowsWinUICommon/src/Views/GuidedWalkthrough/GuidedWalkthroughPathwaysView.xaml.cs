/*
 * A WinUI page takes its view model from the navigation parameter and, once unloaded, unsubscribes
 * itself and disposes the overlay control.
 */
namespace Snap.Windows.WinUI.Common.Views.GuidedWalkthrough
{
    public sealed partial class GuidedWalkthroughPathwaysView : global::Microsoft.UI.Xaml.Controls.Page
    {
        public GuidedWalkthroughPathwaysView()
        {
            this.InitializeComponent();
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// A non-null DataContext of another type makes this cast throw InvalidCastException on
        /// each read.
        /// </summary>
        public Snap.Core.ViewModels.GuidedWalkthrough.GuidedWalkthroughPathwaysViewModel ViewModel => (Snap.Core.ViewModels.GuidedWalkthrough.GuidedWalkthroughPathwaysViewModel)DataContext;

        public void Dispose()
        {
            Unloaded -= OnUnloaded;
            OverlayControl?.Dispose();
            // Clearing the field makes a repeated Dispose skip the overlay through the
            // null-conditional call.
            OverlayControl = null;
        }

        protected override void OnNavigatedTo(global::Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            DataContext = e.Parameter;
        }

        private void OnUnloaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            Dispose();
        }
    }
}
