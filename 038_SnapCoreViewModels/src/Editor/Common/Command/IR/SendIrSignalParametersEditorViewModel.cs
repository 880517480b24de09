/*
 * Edits the learned IR data of a SendIrSignal command by reusing the button-learning dialog. The
 * dialog starts from the command's current LearnedData. It passes null where RemoteEditorViewModel
 * passes an end callback. On closing with any result but Cancel, the dialog's LearnedData is
 * copied back to the command, and onDone then runs for every result. ActualViewModelType reports
 * RemoteButtonLearningViewModel rather than this type.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common.Command.IR
{
    public sealed class SendIrSignalParametersEditorViewModel : RemoteButtonLearningViewModel, ICommandParametersEditorViewModel
    {
        #region fields
        private readonly SendIrSignal _command;
        private readonly Action _onDone;
        #endregion
        #region constructors/destructor
        public SendIrSignalParametersEditorViewModel(SendIrSignal sendIrSignalCommand, Action onDone) : base (null, sendIrSignalCommand.LearnedData)
        {
            // fields
            _command = sendIrSignalCommand;
            _onDone = onDone;

            // init
            Localize();
        }
        #endregion

        #region ICommandParametersEditorViewModel

        public CommandHandler Command => _command;
        public Type ActualViewModelType => typeof(RemoteButtonLearningViewModel);

        #endregion
        #region overrides

        /// <summary>
        /// The base closing logic runs first, then the data is written back. onDone is invoked
        /// without a null check, so it must be supplied.
        /// </summary>
        protected override void OnClosing(ModalResult result)
        {
            base.OnClosing(result);
            if (result != ModalResult.Cancel)
            {
                _command.LearnedData = LearnedData;
            }
            _onDone.Invoke();
        }

        #endregion
    }
}
