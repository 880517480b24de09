/*
 * Base for modal dialogs. It gives subclasses command dictionaries and reports the dialog's
 * outcome through the result callback.
 */
using System;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Common
{
    public abstract class ModalViewModel : SnapViewModelBase
    {
        private readonly Action<ModalResult> _resultAction;
        protected readonly AsyncCommandDictionary AsyncCommands;
        protected readonly CommandDictionary Commands;

        private bool _closed;

        protected ModalViewModel(Action<ModalResult> resultAction)
        {
            _resultAction = resultAction;
            Commands = new CommandDictionary();
            AsyncCommands = new AsyncCommandDictionary();
        }

        public void Close(ModalResult result)
        {
            // The flag makes Close run at most once. A later Save after Cancel does nothing, so
            // OnClosing and the callback never fire twice.
            if (_closed)
            {
                return;
            }
            _closed = true;

            // OnClosing runs before the caller's callback, so subclasses can finish their work
            // before the result is seen.
            OnClosing(result);
            _resultAction?.Invoke(result);
        }

        protected virtual void OnClosing(ModalResult result) { }
    }
}
