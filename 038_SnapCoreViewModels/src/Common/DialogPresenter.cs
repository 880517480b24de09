using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// If multiple dialogs are shown, we use this class to keep track of them and to know which one to close
    /// when a dialog calls CloseMeAsync.  The top of the modal stack is effectively the current dialog, and
    /// should be the only one allowed to close.
    /// </summary>
    public sealed class DialogPresenter : IDialogPresenter
    {
        private readonly ILogger _logger;
        private readonly IMainThreadDispatcher _dispatcher;

        /// <summary>
        /// The last shown dialog is on top, and only that one may be closed.
        /// </summary>
        private readonly ObservableStack<DialogInfo> _dialogStack = new ObservableStack<DialogInfo>();

        private readonly IDisposable _updateCurrentDialogSubscription;

        public DialogPresenter(ILogger<DialogPresenter> logger, IMainThreadDispatcher dispatcher)
        {
            _logger = logger;
            _dispatcher = dispatcher;

            // Each push or pop changes Count, which re-raises CurrentDialog. The subscription is
            // kept so Dispose can end it.
            _updateCurrentDialogSubscription = _dialogStack.SafeWeakSubscribe<int>(
                nameof(_dialogStack.Count),
                (_, _) => this.SafeRaisePropertyChanged(nameof(CurrentDialog)));
        }

        public event ShowDialogHandler OnShowDialog;
        public event CloseTopDialogHandler OnCloseTopDialog;

        public IEnumerable<IDialogInfo> Dialogs => _dialogStack;

        /// <summary>
        /// The topmost dialog on the dialog stack.  This presumably will be the currently active dialog.
        /// </summary>
        public IDialogInfo CurrentDialog => _dialogStack.Count > 0 ? _dialogStack.Peek() : null;

        /// <summary>
        /// All UI-affecting operations (showing, closing, switching to modal pages, etc.) must happen on the main thread.
        /// Because ShowDialog may be called from non-UI threads, we need to route that particular operation through
        /// the RequestMainThreadAction method of the IMainThreadDispatcher.
        /// </summary>
        /// <param name="dialog"></param>
        public void ShowDialog(DialogInfo dialog)
        {
            _dispatcher.RequestMainThreadAction(() =>
            {
                _dialogStack.Push(dialog);
                OnShowDialog?.Invoke(dialog);
            });
        }

        public void CloseDialog(MvxViewModel dialog)
        {
            _dispatcher.RequestMainThreadAction(() =>
            {
                IDialogInfo topOfStack = _dialogStack.Count > 0 ? _dialogStack.Peek() : null;

                // The cast to object forces a reference comparison, so only the exact instance on
                // top matches.
                if ((object)topOfStack?.Dialog == dialog)
                {
                    _dialogStack.Pop();
                    OnCloseTopDialog?.Invoke();
                }
                else
                {
                    // A request from a dialog that is not on top is logged, and the stack is left
                    // as it was.
                    _logger.LogError("Cannot close a dialog that is not the topmost dialog");
                }
            });
        }

        public void Dispose()
        {
            // Runs directly rather than through the dispatcher. Every open dialog is popped and
            // raises OnCloseTopDialog, and CurrentDialog notifications still fire because the
            // subscription ends afterwards.
            CloseAllDialogs();
            _updateCurrentDialogSubscription.Dispose();
        }

        private void CloseTopDialog()
        {
            var topOfStack = _dialogStack.Count > 0 ? _dialogStack.Peek() : null;

            if (topOfStack != null)
            {
                _dialogStack.Pop();
                OnCloseTopDialog?.Invoke();
            }
            else
            {
                _logger.LogError("Attempted to close the top dialog, but no dialogs are showing.");
            }
        }

        private void CloseAllDialogs()
        {
            // Ends because each CloseTopDialog call pops one entry while Count is above zero.
            while (_dialogStack.Count > 0)
            {
                CloseTopDialog();
            }
        }
    }
}
