/*
 * Wizard page hosting a login view: ViewModel casts whatever data context the page is given, and
 * the UnconventionalDispose override tears down the nested login view through that same method
 * before letting the base page clean up.
 */
namespace Snap.Windows.WinUI.Common.Views.Common
{
    using Snap.Core.ViewModels.Common;
    using Snap.Windows.WinUI.Common.Views.Editor;
    using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;
    
    
    public sealed partial class UserLoginWizardPageView : WizardPageBase
    {
        /// <summary>
        /// UserLoginWizardPageView
        /// </summary>
        public UserLoginWizardPageView()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Returns the view model that is set as the data context as a typed instance.
        /// </summary>
        public UserLoginWizardPageViewModel ViewModel
        {
            get
            {
                return (UserLoginWizardPageViewModel)this.DataContext;
            }
        }
        
        protected override void UnconventionalDispose(bool disposing)
        {
            if (disposing)
            {
                // Reset to null so a repeated call skips the login view.
                this.LoginView?.UnconventionalDispose();
                this.LoginView = null;
            }
            
            base.UnconventionalDispose(disposing);
        }
    }
}
