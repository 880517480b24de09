/*
 * Code-behind for a WinUI wizard page that loads its XAML, exposes the DataContext as the
 * purchase-options view model, and overrides which transitions the page uses.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using MvvmCross.Commands;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml.Media.Animation;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser
{
    /// <summary>
    /// Wizard view that allows user to see purchase options for a new user.
    /// </summary>
    public sealed partial class NewUserWizardPurchaseOptionsView : WizardPageBase
    {
        public NewUserWizardPurchaseOptionsView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The cast throws if DataContext is set to any other type, and yields null while
        /// DataContext is null.
        /// </summary>
        public NewUserWizardPurchaseOptionsViewModel ViewModel => (NewUserWizardPurchaseOptionsViewModel)DataContext;

        protected override TransitionCollection FactoryTransition(NavigationMode mode, bool isFrom)
        {
            // Only the case where mode is New and isFrom is false gets null instead of a
            // transition collection; every other mode and direction uses the base page's
            // collection.
            if (mode == NavigationMode.New && !isFrom)
            {
                return null;
            }
            else
            {
                return base.FactoryTransition(mode, isFrom);
            }
        }
    }
}
