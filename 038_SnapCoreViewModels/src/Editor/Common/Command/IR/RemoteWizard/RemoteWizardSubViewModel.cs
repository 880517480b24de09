/*
 * Base for the wizard's pages: each page keeps a fixed index and may react to being left, and the
 * generic form reports its result to the owner through a callback.
 */
using System;

namespace Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteWizard
{
    public class RemoteWizardSubViewModel : SnapViewModelBase
    {
        public RemoteWizardSubViewModel(int index)
        {
            Index = index;
        }

        public int Index
        {
            get => field;
            private set
            {
                if (field == value)
                    return;

                field = value;
                RaisePropertyChanged(nameof(Index));
            }
        }

        public virtual void OnNavigatingFrom()
        { }
    }

    public class RemoteWizardSubViewModel<T> : RemoteWizardSubViewModel
    {
        private readonly Action<T> _resultAction;

        private T _returnValue;

        public RemoteWizardSubViewModel(int index, Action<T> resultAction) : base(index)
        {
            _resultAction = resultAction;
        }

        /// <summary>
        /// Every assignment, even of an equal value, stores the value, calls the owner's callback
        /// and then raises PropertyChanged; the attribute keeps property-change weaving from adding
        /// an equality check.
        /// </summary>
        [PropertyChanged.DoNotCheckEquality]
        public T ReturnInfo
        {
            get => _returnValue;
            set
            {
                _returnValue = value;
                _resultAction.Invoke(_returnValue);
                RaisePropertyChanged(nameof(ReturnInfo));
            }
        }
    }
}
