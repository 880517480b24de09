/*
 * Code-behind for a wizard page that loads its XAML and exposes its DataContext as the
 * activation-key view model.
 */
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Microsoft.UI.Xaml.Controls;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser
{
    /// <summary>
    /// WinUI NewUserWizardActivationKeyView
    /// </summary>
    public sealed partial class NewUserWizardActivationKeyView : WizardPageBase
    {
        public NewUserWizardActivationKeyView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A DataContext of another type makes this cast throw InvalidCastException, while a null
        /// DataContext returns null.
        /// </summary>
        public NewUserWizardActivationKeyViewModel ViewModel => (NewUserWizardActivationKeyViewModel)DataContext;
    }
}
