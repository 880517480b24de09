/*
 * Builds a login dialog on the base dialog with a named style, hands the supplied view model to
 * its data context handler, and on disposal releases the nested login view before the base
 * dialog's own cleanup.
 */
namespace Snap.Windows.WinUI.Common.Views.Common
{
    using MvvmCross.WeakSubscription;
    
    using WinRT;
    using Microsoft.UI.Xaml;
    using Snap.Core.ViewModels.Common;
    
    
    public sealed partial class UserLoginDialogView : global::Snap.Windows.WinUI.Common.Views.Common.SnapDialog
    {
        /// <summary>
        /// UserLoginDialogView
        /// </summary>
        public UserLoginDialogView(UserLoginDialogViewModel viewModel) : 
                base("SnapContentDialogStyle")
        {
            this.InitializeComponent();
            this.DataContextHandler.DataContext = viewModel;
        }
        
        /// <summary>
        /// Returns the view model that is set during the constructor as a typed instance.
        /// </summary>
        public UserLoginDialogViewModel ViewModel
        {
            get
            {
                // The direct cast throws if the data context holds another type and yields null
                // when it is unset.
                return (UserLoginDialogViewModel)this.DataContext;
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null check and the reset make a second disposal skip the nested view.
                this.UserLoginView?.Dispose();
                this.UserLoginView = null;
            }
            
            base.Dispose(disposing);
        }
    }
}
