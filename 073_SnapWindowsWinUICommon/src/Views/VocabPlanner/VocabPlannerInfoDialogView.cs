namespace Snap.Windows.WinUI.Common.Views.VocabPlanner
{
    using global::Snap.Core.ViewModels.VocabPlanner;
    using global::Snap.Windows.WinUI.Common.Views.Common;

    /// <summary>
    /// Vocabulary Planner's New Game Wizard information dialog view.
    /// </summary>
    public sealed partial class VocabPlannerInfoDialogView : SnapDialog
    {
        /// <summary>
        /// Gets view model for this instance.
        /// </summary>
        public VocabPlannerInfoDialogViewModel ViewModel => (VocabPlannerInfoDialogViewModel)DataContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="VocabPlannerInfoDialogView"/> class.
        /// </summary>
        public VocabPlannerInfoDialogView(VocabPlannerInfoDialogViewModel viewModel) : base("SnapContentDialogStyle")
        {
            // Loads the XAML and creates the x:Bind bindings; every binding path goes through
            // ViewModel.
            InitializeComponent();

            // ViewModel casts DataContext to VocabPlannerInfoDialogViewModel, so the bindings
            // depend on this view model being assigned.
            DataContextHandler.DataContext = viewModel;
        }
    }
}
