/*
 * Code-behind for a WinUI view that loads its XAML and exposes its DataContext as the remote
 * wizard run view model.
 */
using Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteWizard;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR.RemoteWizard
{
    public sealed partial class RemoteWizardRunView
    {
        public RemoteWizardRunView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hard cast, re-read on each access: null while DataContext is null, InvalidCastException
        /// if it holds another type.
        /// </summary>
        public RemoteWizardRunViewModel ViewModel => (RemoteWizardRunViewModel)DataContext;
    }
}
