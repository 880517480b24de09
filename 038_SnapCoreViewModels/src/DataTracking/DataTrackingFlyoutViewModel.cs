using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.DataTracking
{
    /// <summary>
    /// Contains the logic of the data tracking settings flyout.
    /// </summary>
    public class DataTrackingFlyoutViewModel : ModalViewModel, ILocalizable
    {
        private string titleText;
        
        /// <summary>
        /// Initialize a new instance of the DataTrackingFlyoutViewModel class.
        /// </summary>
        /// <param name="pageSet">The current page set.</param>
        /// <param name="resultAction">The close action for this dialog.</param>
        public DataTrackingFlyoutViewModel(PageSet pageSet, System.Action<ModalResult> resultAction) : base(resultAction)
        {
            // Created before Localize runs, because Localize forwards to it.
            this.MainViewModel = new DataTrackingViewModel(pageSet);
            // Closing from the button reports Cancel to the result action.
            this.CloseCommand = new MvxCommand(() => Close(ModalResult.Cancel));
            // Resolved once here; the image is not reloaded on later Localize calls.
            this.CloseImage = Snap.Core.Ioc.CoreIoc.Provider.Resolve<IResourceService>().GetImage("exit_black.emf");

            this.Localize();
        }

        public string TitleText
        {
            get => this.titleText;
            private set
            {
                if (string.Equals(this.titleText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.titleText = value;
                this.RaisePropertyChanged(() => this.TitleText);
            }
        }

        /// <summary>
        /// Gets the main view model for this panel.
        /// </summary>
        public DataTrackingViewModel MainViewModel { get; }

        /// <summary>
        /// Gets a command to close this panel.
        /// </summary>
        public IMvxCommand CloseCommand { get; }

        /// <summary>
        /// Gets the close button image.
        /// </summary>
        public IBritezaImage CloseImage { get; }

        public void Localize()
        {
            this.TitleText = Strings.DataTrackingTitle;
            // Forwarded so that re-localizing the flyout also updates the inner panel's text.
            this.MainViewModel.Localize();
        }
    }
}
