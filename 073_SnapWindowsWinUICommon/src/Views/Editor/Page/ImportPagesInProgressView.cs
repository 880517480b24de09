namespace Snap.Windows.WinUI.Common.Views.Editor.Page
{
    /// <summary>
    /// A wizard page with elements used to show progress to the user.
    /// </summary>
    public sealed partial class ImportPagesInProgressView : global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.WizardPageBase
    {
        /// <summary>
        /// Constructs a new instance of the <see cref="ImportPagesInProgressView"/> class. 
        /// </summary>
        public ImportPagesInProgressView()
        {
            InitializeComponent();
        }

        public Snap.Core.ViewModels.Editor.Page.ImportPagesInProgressViewModel ViewModel
        {
            get
            {
                // The XAML x:Bind paths read through this property. A DataContext of another type
                // throws InvalidCastException, and a null one returns null.
                return (Snap.Core.ViewModels.Editor.Page.ImportPagesInProgressViewModel)DataContext;
            }
        }

    }
}
