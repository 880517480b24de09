/*
 * Code-behind for a brand picker. Clicking a brand list item sets the view model's ReturnInfo,
 * submitting a search query takes focus off the search box, and releasing a pointer on the search
 * box asks for the touch input pane. The constructor attaches these three handlers, and
 * UnconventionalDispose detaches them when disposing.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteWizard;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.IrAbstractionComponent.SignalLookup;
using TextControlHelper = Snap.Windows.WinUI.Common.Views.Common.TextControlHelper;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR.RemoteWizard
{
    public sealed partial class RemoteWizardBrandView
    {
        /// <summary>
        /// Kept in a field so that RemoveHandler receives the same delegate instance that
        /// AddHandler registered.
        /// </summary>
        private readonly PointerEventHandler _brandSearchBoxPointerReleasedHandler;

        public RemoteWizardBrandViewModel ViewModel => (RemoteWizardBrandViewModel)this.DataContext;

        public RemoteWizardBrandView()
        {
            this.InitializeComponent();
            this.BrandList.ItemClick += this.BrandList_OnItemClick;
            this.BrandSearchBox.QuerySubmitted += this.OnQuerySubmitted;
            this._brandSearchBoxPointerReleasedHandler =
                new PointerEventHandler(this.OnBrandSearchBoxBoxPointerReleased);
            // Passing true makes the handler run even when the search box has already marked the
            // pointer release as handled.
            this.BrandSearchBox.AddHandler(UIElement.PointerReleasedEvent, this._brandSearchBoxPointerReleasedHandler,
                true);
        }

        protected override void UnconventionalDispose(bool disposing)
        {
            if (disposing)
            {
                this.BrandSearchBox.RemoveHandler(UIElement.PointerReleasedEvent, this._brandSearchBoxPointerReleasedHandler);
                this.BrandList.ItemClick -= this.BrandList_OnItemClick;
                this.BrandSearchBox.QuerySubmitted -= this.OnQuerySubmitted;
            }

            base.UnconventionalDispose(disposing);
        }

        private void BrandList_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // A clicked item that is not an IDeviceBrand becomes null here and leaves ReturnInfo
            // unchanged.
            var item = e.ClickedItem as IDeviceBrand;
            if (item is not null)
            {
                this.ViewModel.ReturnInfo = item;
            }
        }

        private void OnQuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            if (sender is AutoSuggestBox asb)
            {
                TextControlHelper.LoseFocusFrom(asb);
            }
        }

        private void OnBrandSearchBoxBoxPointerReleased(object sender, PointerRoutedEventArgs e)
        {
            TextControlHelper.TryShowInputPane(this.BrandSearchBox);
        }
    }
}
