/*
 * Page whose view model arrives as the navigation parameter, and which disposes its overlay
 * control when unloaded or disposed directly.
 */
namespace Snap.Windows.WinUI.Common.Views.GuidedWalkthrough
{
    using System;
    using Snap.Core.ViewModels.GuidedWalkthrough;
    using Snap.Windows.WinUI.Common.Views;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Navigation;

    public sealed partial class GuidedWalkthroughPageView : IDisposable
    {
        public GuidedWalkthroughPageView()
        {
            this.InitializeComponent();
            // Unloading runs Dispose, so the overlay is released without a caller disposing the
            // page.
            this.Unloaded += this.OnUnloaded;
        }

        /// <summary>
        /// Reading this throws if DataContext holds another type.
        /// </summary>
        public GuidedWalkthroughPageViewModel? ViewModel => (GuidedWalkthroughPageViewModel?)this.DataContext;

        public void Dispose()
        {
            this.Unloaded -= this.OnUnloaded;
            this.OverlayControl?.Dispose();
            // Clearing the field makes a repeated Dispose skip the overlay.
            this.OverlayControl = null;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // ViewModel reads this value back by casting DataContext.
            base.DataContext = e.Parameter;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e) => this.Dispose();
    }
}
