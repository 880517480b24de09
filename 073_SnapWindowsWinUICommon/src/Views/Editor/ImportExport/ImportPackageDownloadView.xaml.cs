/*
 * Code-behind for a wizard page that loads its XAML and exposes its data context as a typed
 * download view model.
 */
namespace Snap.Windows.WinUI.Common.Views.Editor.ImportExport;

using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class ImportPackageDownloadView : WizardPageBase
{
    public ImportPackageDownloadView()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Casts on every read: a null DataContext gives null, and a DataContext of any other type
    /// throws InvalidCastException.
    /// </summary>
    public ImportPackageDownloadViewModel ViewModel => (ImportPackageDownloadViewModel)this.DataContext;
}
