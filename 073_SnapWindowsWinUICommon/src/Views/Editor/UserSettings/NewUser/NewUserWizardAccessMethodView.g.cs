#pragma warning disable 1591

using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser
{
    public sealed partial class NewUserWizardAccessMethodView : global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.WizardPageBase
    {
        private static readonly global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardAccessMethodView, global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardAccessMethodViewModel> BindingDescription;
        private global::Snap.Core.Common.SimpleOneWayBindingContext<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardAccessMethodView, global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardAccessMethodViewModel> _bindingContext;
        private global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardAccessMethodItem _selectedAccessMethodItem;

        public NewUserWizardAccessMethodView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The ViewModel for this NewUserWizardAccessMethodView.
        /// </summary>
        public global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardAccessMethodViewModel ViewModel
        {
            get
            {
                return (global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardAccessMethodViewModel)this.DataContext;
            }
        }


        public global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardAccessMethodItem SelectedAccessMethodItem
        {
            get => _selectedAccessMethodItem;
            set
            {
                _selectedAccessMethodItem = value;
                RestartGifAnimation(_selectedAccessMethodItem);
            }
        }

        protected override void InitializeBindings()
        {
            base.InitializeBindings();

            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new global::Snap.Core.Common.SimpleOneWayBindingContext<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardAccessMethodView, global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardAccessMethodViewModel>((global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardAccessMethodView)this, this.ViewModel, BindingDescription, updateImmediately: true);

        }

        protected override void UnconventionalDispose(bool disposing)
        {
            if (disposing)
            {
                _bindingContext?.Dispose();
                _bindingContext = null;
            }
            base.UnconventionalDispose(disposing);
        }

        private void RestartGifAnimation(Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardAccessMethodItem selectedAccessMethodItem)
        {
            var container = AccessMethodGridView.ContainerFromItem(selectedAccessMethodItem);
            if (container != null)
            {
                var imageView = container.FindChild("AnimatedImageView");
                if (imageView is Microsoft.UI.Xaml.Controls.Image image)
                {
                    var bitmapImage = image.Source as Microsoft.UI.Xaml.Media.Imaging.BitmapImage;
                    if (bitmapImage != null)
                    {
                        bitmapImage.Stop();
                        bitmapImage.Play();
                    }
                }
            }
        }

        static NewUserWizardAccessMethodView()
        {
            var bindingDesc = new global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardAccessMethodView, global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardAccessMethodViewModel>();
            bindingDesc.Add((global::System.Linq.Expressions.Expression<global::System.Func<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardAccessMethodView, object>>)(v => v.SelectedAccessMethodItem), (global::System.Linq.Expressions.Expression<global::System.Func<global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardAccessMethodViewModel, object>>)(vm => vm.SelectedAccessMethodItem));

            BindingDescription = bindingDesc;
        }
    }
}
