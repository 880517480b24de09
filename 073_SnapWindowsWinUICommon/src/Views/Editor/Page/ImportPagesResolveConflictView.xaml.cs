using Snap.Core.Services;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Windows.WinUI.Common.Views.Common;
namespace Snap.Windows.WinUI.Common.Views.Editor.Page
{
    /// <summary>
    /// Dialog that lets the user resolve a conflict while importing pages.
    /// </summary>
    public sealed partial class ImportPagesResolveConflictView : SnapDialog
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ImportPagesResolveConflictView class.
        /// </summary>
        public ImportPagesResolveConflictView(ImportPagesResolveConflictViewModel viewModel) :
            base("SnapContentDialogStyle")
        {
            InitializeComponent();
            DataContextHandler.DataContext = viewModel;
        }

        #endregion


        #region ViewModel

        /// <summary>
        /// Gets the view model.
        /// </summary>
        public new ImportPagesResolveConflictViewModel ViewModel => (ImportPagesResolveConflictViewModel)base.DataContext;

        #endregion


        #region Methods

        /// <summary>
        /// The radio buttons bind only their commands, so the current Resolution is shown by
        /// checking one here, after the base bindings run.
        /// </summary>
        protected override void InitializeBindings()
        {
            base.InitializeBindings();

            // Only UseMine and UseTheirs preselect a button; any other Resolution value leaves
            // both unchecked.
            switch (ViewModel.Resolution)
            {
                case ConflictResolutionOption.UseMine:
                    UseMineRadioButton.IsChecked = true;
                    break;

                case ConflictResolutionOption.UseTheirs:
                    UseTheirsRadioButton.IsChecked = true;
                    break;
            }
        }

        #endregion
    }
}
