using Microsoft.UI.Xaml;
using Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions
{

    /// <summary>
    /// Dialog shown for adding or editing a single pronunciation exception.
    /// </summary>
    public sealed partial class PronunciationExceptionEditorView
    {

        #region Public Methods

        /// <summary>
        /// Returns the binding object, cast to the right type
        /// </summary>
        public PronunciationExceptionEditorViewModel ViewModel => (PronunciationExceptionEditorViewModel)DataContext;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="viewModel"></param>
        public PronunciationExceptionEditorView
            (
            PronunciationExceptionEditorViewModel viewModel
            ) : base("SnapContentDialogStyle")
        {
            // Creates WordValue and PronunciationValue, which OnLoaded focuses.
            InitializeComponent();

            // The ViewModel property and every x:Bind in the markup read the view model cast from
            // DataContext.
            DataContextHandler.DataContext = viewModel;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Once the page is loaded, configure it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="routedEventArgs"></param>
        protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs) {

            base.OnLoaded(sender, routedEventArgs);

            // When editing, the word box is disabled through IsNewException, so focus goes to the
            // pronunciation box, where Enter saves.
            if (ViewModel.IsNewException) {
                WordValue.SafeFocus(FocusState.Programmatic);
            }
            else {
                PronunciationValue.SafeFocus(FocusState.Programmatic);
            }
        }

        #endregion

    }
}
