/*
 * Shows a localized message dialog and reports how it closed. Each read of ShowMessageDialog hands
 * out a new builder bound to the presenter, so keys set for one dialog never carry over to the
 * next. The With calls store keys and return the same builder, so they chain in any order.
 * ShowAsync wraps the keys in an AlertDialogViewModel, presents it, and turns its close callback
 * into a task.
 */
using System.Threading.Tasks;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// Shows the core's message dialogs as an AlertDialogViewModel through the dialog presenter;
    /// the accept key labels its OK button and the cancel key its cancel button.
    /// </summary>
    public sealed class SnapMessageAlert : ISnapMessageAlert
    {
        private readonly IDialogPresenter _dialogPresenter;

        public SnapMessageAlert(IDialogPresenter dialogPresenter)
        {
            _dialogPresenter = dialogPresenter;
        }

        /// <inheritdoc/>
        public ISnapMessageDialog ShowMessageDialog => new SnapMessageDialog(_dialogPresenter);

        private sealed class SnapMessageDialog : ISnapMessageDialog
        {
            private readonly IDialogPresenter _dialogPresenter;
            /// <summary>
            /// Keys left unset stay null and reach AlertDialogViewModel as null.
            /// </summary>
            private string _titleKey;
            private string _messageTextKey;
            private string _acceptButtonTextKey;
            private string _cancelButtonTextKey;

            public SnapMessageDialog(IDialogPresenter dialogPresenter)
            {
                _dialogPresenter = dialogPresenter;
            }

            /// <summary>
            /// Calling a With setter twice keeps the last key.
            /// </summary>
            public ISnapMessageDialog WithTitleKey(string titleKey)
            {
                _titleKey = titleKey;
                return this;
            }

            public ISnapMessageDialog WithMessageTextKey(string messageTextKey)
            {
                _messageTextKey = messageTextKey;
                return this;
            }

            public ISnapMessageDialog WithAcceptButtonTextKey(string acceptButtonTextKey)
            {
                _acceptButtonTextKey = acceptButtonTextKey;
                return this;
            }

            public ISnapMessageDialog WithCancelButtonTextKey(string cancelButtonTextKey)
            {
                _cancelButtonTextKey = cancelButtonTextKey;
                return this;
            }

            /// <summary>
            /// Completes when the dialog closes, with true only for Ok.
            /// </summary>
            public Task<bool> ShowAsync()
            {
                var tcs = new TaskCompletionSource<bool>();
                // Declared before it is built so the close callback can name the view model it has
                // to close.
                AlertDialogViewModel alertDialogViewModel = null;
                alertDialogViewModel = new AlertDialogViewModel(_titleKey, _messageTextKey, _acceptButtonTextKey, _cancelButtonTextKey, result =>
                {
                    // The dialog is closed before the task completes, so code awaiting ShowAsync
                    // resumes after the close request.
                    _dialogPresenter.CloseDialog(alertDialogViewModel);
                    tcs.SetResult(result == ModalResult.Ok);
                });

                _dialogPresenter.ShowDialog(new StandardDialogInfo(alertDialogViewModel));

                // Stays pending until the callback fires; Cancel or any result other than Ok gives
                // false.
                return tcs.Task;
            }
        }
    }
}
