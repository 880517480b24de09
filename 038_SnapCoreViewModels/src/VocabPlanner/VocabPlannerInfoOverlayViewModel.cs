/*
 * Backs a modal overlay that explains the vocabulary planner's editing tools, bulk edit and
 * quick-add, and has a single Done button. The constructor takes a snapshot of whether quick-add
 * is expanded, read from the same breadcrumb flag that the bottom bar's QuickAddIsExpanded
 * toggles. The onDone callback takes no arguments, so the modal result is discarded.
 */
namespace Snap.Core.ViewModels.VocabPlanner
{
    using System;
    using System.Windows.Input;
    using Snap.Core.Common;
    using Ioc;
    using Locale;
    using ViewModels.Common;

    public class VocabPlannerInfoOverlayViewModel : ModalViewModel, ILocalizable
    {
        private string _infoText;
        private string _rightToolbarEditText;
        private string _bulkOperationText;
        private string _quickAddText;
        private string _doneText;

        /// <summary>
        /// The lambda passed to the base ignores the ModalResult, so onDone runs the same way
        /// however the overlay closes.
        /// </summary>
        public VocabPlannerInfoOverlayViewModel(Action onDone)
            : base(_ => onDone())
        {
            // Read only once, here. Later toggles of the flag do not update this overlay, because
            // the property is get-only and raises no change notification.
            this.QuickAddIsExpanded = CoreIoc.Provider.Resolve<EntityModel.IGlobalSettings>().Breadcrumbs.Flags.HasFlag(BreadcrumbFlags.VocabPlannerQuickAdd);

            this.Localize();
        }

        public string InfoText
        {
            get => this._infoText;
            private set
            {
                if (string.Equals(this._infoText, value))
                {
                    return;
                }

                this._infoText = value;
                this.RaisePropertyChanged(() => this.InfoText);
            }
        }

        public string RightToolbarEditText
        {
            get => this._rightToolbarEditText;
            private set
            {
                if (string.Equals(this._rightToolbarEditText, value))
                {
                    return;
                }

                this._rightToolbarEditText = value;
                this.RaisePropertyChanged(() => this.RightToolbarEditText);
            }
        }

        public string BulkOperationText
        {
            get => this._bulkOperationText;
            private set
            {
                if (string.Equals(this._bulkOperationText, value))
                {
                    return;
                }

                this._bulkOperationText = value;
                this.RaisePropertyChanged(() => this.BulkOperationText);
            }
        }

        public string QuickAddText
        {
            get => this._quickAddText;
            private set
            {
                if (string.Equals(this._quickAddText, value))
                {
                    return;
                }

                this._quickAddText = value;
                this.RaisePropertyChanged(() => this.QuickAddText);
            }
        }

        public string DoneText
        {
            get => this._doneText;
            private set
            {
                if (string.Equals(this._doneText, value))
                {
                    return;
                }

                this._doneText = value;
                this.RaisePropertyChanged(() => this.DoneText);
            }
        }

        public bool QuickAddIsExpanded { get; }

        /// <summary>
        /// Closes with Ok, although the constructor's callback drops the result.
        /// </summary>
        public ICommand DoneCommand => this.Commands.Get(() => this.Close(ModalResult.Ok));

        /// <summary>
        /// InfoText uses the same VocabFilterInfoDescription string as
        /// VocabPlannerInfoDialogViewModel's prompt, so editing that string changes both. Setters
        /// raise changes only when the text differs.
        /// </summary>
        public void Localize()
        {
            this.InfoText = Strings.VocabFilterInfoDescription;
            this.RightToolbarEditText = Strings.VocabFilterEditingToolsInfo;
            this.BulkOperationText = Strings.VocabFilterBulkEditInfo;
            this.QuickAddText = Strings.VocabFilterQuickAddInfo;
            this.DoneText = Strings.GenericDone;
        }
    }
}
