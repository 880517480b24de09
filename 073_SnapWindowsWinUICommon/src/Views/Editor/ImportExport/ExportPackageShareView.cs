/*
 * Connects an AutoSuggestBox on a wizard page to its view model. Submitting a query either adds
 * the chosen suggestion as an email address through AddCommand or runs SubmitQueryCommand on the
 * typed text. Programmatic text changes that leave the view model's UserInput empty try to hide
 * the input pane, and pointer releases on the box try to show it. Handlers attached in the
 * constructor are detached in UnconventionalDispose when disposing is true.
 */
using Microsoft.UI.Xaml.Input;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Windows.WinUI.Common.Views.Common;
using WinRT;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.ImportExport
{
    public sealed partial class ExportPackageShareView : WizardPageBase
    {
        /// <summary>
        /// The delegate is kept in a field so that RemoveHandler receives the same instance that
        /// AddHandler registered.
        /// </summary>
        private readonly PointerEventHandler _autoSuggestBoxPointerReleasedHandler;

        public ExportPackageShareView() : base()
        {
            this.InitializeComponent();
            this.AutoSuggest.QuerySubmitted += this.AutoSuggestBox_QuerySubmitted;
            this.AutoSuggest.TextChanged += this.AutoSuggestBox_TextChanged;
            this._autoSuggestBoxPointerReleasedHandler = OnAutoSuggestBoxPointerReleased;
            // Passing true as handledEventsToo makes this handler run even when an inner part of
            // the box has already marked the pointer release as handled.
            this.AutoSuggest.AddHandler(PointerReleasedEvent, this._autoSuggestBoxPointerReleasedHandler, true);
        }

        /// <summary>
        /// DataContext is cast directly, so it must hold an ExportPackageShareViewModel whenever a
        /// handler below runs.
        /// </summary>
        public ExportPackageShareViewModel ViewModel => (ExportPackageShareViewModel)this.DataContext;


        protected override void UnconventionalDispose(bool disposing)
        {
            if (disposing)
            {
                this.AutoSuggest.RemoveHandler(PointerReleasedEvent, this._autoSuggestBoxPointerReleasedHandler);
                this.AutoSuggest.QuerySubmitted -= this.AutoSuggestBox_QuerySubmitted;
                this.AutoSuggest.TextChanged -= this.AutoSuggestBox_TextChanged;
            }

            // The base cleanup runs whether or not disposing is true.
            base.UnconventionalDispose(disposing);
        }

        #region AutoSuggestBox events

        private void AutoSuggestBox_QuerySubmitted(Microsoft.UI.Xaml.Controls.AutoSuggestBox sender,
            Microsoft.UI.Xaml.Controls.AutoSuggestBoxQuerySubmittedEventArgs args)
        {
            sender.SafeFocus(Microsoft.UI.Xaml.FocusState.Programmatic);

            // ChosenSuggestion is null when Enter is pressed without picking an item, so that
            // case, like any non-string suggestion, takes the else branch.
            if (args.ChosenSuggestion is string userEmailAddress)
            {
                if (this.ViewModel.AutoSuggestViewModel.AddCommand.CanExecute(userEmailAddress))
                {
                    this.ViewModel.AutoSuggestViewModel.AddCommand.Execute(userEmailAddress);
                }
            }
            else
            {
                if (this.ViewModel.AutoSuggestViewModel.SubmitQueryCommand.CanExecute())
                {
                    this.ViewModel.AutoSuggestViewModel.SubmitQueryCommand.Execute();
                }
            }
        }

        private void AutoSuggestBox_TextChanged(Microsoft.UI.Xaml.Controls.AutoSuggestBox sender,
            Microsoft.UI.Xaml.Controls.AutoSuggestBoxTextChangedEventArgs args)
        {
            // Only programmatic changes are checked, so typing by the user never reaches the hide
            // call.
            if (args.Reason == Microsoft.UI.Xaml.Controls.AutoSuggestionBoxTextChangeReason.ProgrammaticChange)
            {
                if (string.IsNullOrEmpty(this.ViewModel.AutoSuggestViewModel.UserInput))
                {
                    // The null-conditional call skips hiding when no input pane is found for the
                    // box.
                    TextControlHelper.GetInputPane(sender)?.TryHide();
                }
            }
        }

        private void OnAutoSuggestBoxPointerReleased(object sender, PointerRoutedEventArgs e)
        {
            AutoSuggest.TryShowInputPane();
        }

        #endregion
    }
}
