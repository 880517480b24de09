/*
 * Backs a modal thickness picker. The result callback goes to ModalViewModel, and the dialog binds
 * to a doodle width and a busy flag that raise change notifications only when their values change.
 */
using System;
using Snap.Core.Locale;
using Snap.Core.Ioc;
using System.Linq.Expressions;
using Briteza.DataStructures;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.ModalWindows
{
    public class ThicknessPickerViewModel : ModalViewModel, ILocalizable
    {
        public ThicknessPickerViewModel(Action<ModalResult> resultAction, BritezaSize maxSize)
                : base(resultAction)
        {
            Localize();
        }

        private float doodleWidth;
        public float DoodleWidth
        {
            get { return doodleWidth; }
            set
            {
                // This is an exact float comparison, so any difference, however small, stores the
                // value and notifies listeners.
                if (doodleWidth == value) return;

                doodleWidth = value;
                RaisePropertyChanged(() => DoodleWidth);
            }
        }

        bool isBusy;
        public bool IsBusy

        {
            get { return isBusy; }
            set {
                if (isBusy == value) return;

                isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }
        public virtual void Localize()
        {
        }
    }
 }
