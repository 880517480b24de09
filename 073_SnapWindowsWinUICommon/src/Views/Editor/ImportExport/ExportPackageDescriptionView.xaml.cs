/*
 * Wizard page code-behind that loads its XAML content and exposes its data context as an export
 * package description view model.
 */
using Snap.Core.ViewModels.Editor.ImportExport;

namespace Snap.Windows.WinUI.Common.Views.Editor.ImportExport {
    /// <summary>
    /// ExportPackageDescriptionView.
    /// </summary>
    public sealed partial class ExportPackageDescriptionView : 
        global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.WizardPageBase {

        /// <summary>
        /// ExportPackageDescriptionView
        /// </summary>
        public ExportPackageDescriptionView() {
            // Builds the page's XAML-defined elements.
            InitializeComponent();
        }

        /// <summary>
        /// Casting throws if DataContext holds another type; a null DataContext returns null.
        /// </summary>
        public ExportPackageDescriptionViewModel ViewModel => (ExportPackageDescriptionViewModel)DataContext;
    }
}
