/*
 * Hosts the symbol editor as a dialog and reports its outcome through an onClose delegate. Save
 * passes the edited image from the embedded SymbolEditorViewModel, and cancel passes null. Closing
 * the modal with Ok or Cancel routes to those same commands, and any other result throws. A
 * feedback command opens one color-replacement feedback dialog at a time. That dialog records in
 * the persisted global settings that the feedback prompt has been shown.
 */
using System;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.SymbolEditor
{
    public class SymbolEditorDialogViewModel : ModalViewModel
    {
        #region Private Member Variables

        private readonly IDialogPresenter _dialogPresenter;
        private readonly IGlobalSettings _globalSettings;
        private readonly Action<IBritezaImage?> _onClose;
        private readonly IResourceService _resourceService;
        private readonly ISymbolPickerViewModelDelegate _symbolPickerDelegate;

        private ColorReplacementFeedbackDialogViewModel? _feedbackDialog;
        private IBritezaImage _feedbackImage;
        private string _title;
        private string _doneButtonText;
        private string _cancelButtonText;
        private BritezaCommand _saveCommand;
        private BritezaCommand _cancelCommand;
        private BritezaCommand _feedbackCommand;
        private SymbolEditorViewModel _symbolEditorViewModel;

        private readonly string _sendFeedbackButtonImageKey = "send_feedback.emf";
	
        #endregion Private Member Variables

        /// <summary>
        /// The base gets a null callback, so results reach the owner only through onClose.
        /// </summary>
        public SymbolEditorDialogViewModel(ISymbolPickerViewModelDelegate symbolPickerDelegate, Action<IBritezaImage?> onClose) : base(null)
        {
            _onClose = onClose;
            _symbolPickerDelegate = symbolPickerDelegate;
            _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
            FeedbackImage = _resourceService.GetImage(_sendFeedbackButtonImageKey);
            
            // Reads SymbolEditorViewModel when executed, not when created, so creating the editor
            // view model below this lambda is fine.
            SaveCommand = new BritezaCommand(() =>
            {
                _onClose(SymbolEditorViewModel.Image);
            });
            CancelCommand = new BritezaCommand(() =>
            {
                _onClose(null);
            });
            FeedbackCommand = new BritezaCommand(() =>
            {
	            OnFeedback(false);
            });

            // Created after the commands but before Localize; the SymbolEditorViewModel getter is
            // not used until a command runs.
            SymbolEditorViewModel = new SymbolEditorViewModel(_symbolPickerDelegate);

            Localize();
        }

        #region Properties

        public IBritezaImage FeedbackImage
        {
            get => _feedbackImage;
            private set
            {
                if (Equals(_feedbackImage, value))
                {
                    return;
                }

                _feedbackImage = value;
                RaisePropertyChanged(() => FeedbackImage);
            }
        }

        public string Title
        {
            get => _title;
            private set
            {
                // Ordinal comparison, so calling Localize again with identical strings raises no
                // notifications.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        
        public string DoneButtonText
        {
            get => _doneButtonText;
            private set
            {
                if (string.Equals(_doneButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _doneButtonText = value;
                RaisePropertyChanged(() => DoneButtonText);
            }
        }
        
        public string CancelButtonText
        {
            get => _cancelButtonText;
            private set
            {
                if (string.Equals(_cancelButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cancelButtonText = value;
                RaisePropertyChanged(() => CancelButtonText);
            }
        }
        
        public BritezaCommand SaveCommand
        {
            get => _saveCommand;
            private set
            {
                if (Equals(_saveCommand, value))
                {
                    return;
                }

                _saveCommand = value;
                RaisePropertyChanged(() => SaveCommand);
            }
        }
        
        public BritezaCommand CancelCommand
        {
            get => _cancelCommand;
            private set
            {
                if (Equals(_cancelCommand, value))
                {
                    return;
                }

                _cancelCommand = value;
                RaisePropertyChanged(() => CancelCommand);
            }
        }
        
        public BritezaCommand FeedbackCommand
        {
            get => _feedbackCommand;
            private set
            {
                if (Equals(_feedbackCommand, value))
                {
                    return;
                }

                _feedbackCommand = value;
                RaisePropertyChanged(() => FeedbackCommand);
            }
        }

        public SymbolEditorViewModel SymbolEditorViewModel
        {
            get => _symbolEditorViewModel;
            private set
            {
                if (Equals(_symbolEditorViewModel, value))
                {
                    return;
                }

                _symbolEditorViewModel = value;
                RaisePropertyChanged(() => SymbolEditorViewModel);
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Public so the displayed texts can be refreshed by calling it again; it is also called
        /// once at the end of the constructor.
        /// </summary>
        public void Localize()
        {
            Title = Locale.Strings.SymbolEditorTitle;
            DoneButtonText = Locale.Strings.GenericDone;
            CancelButtonText = Locale.Strings.GenericCancel;
        }

        private void OnFeedback(bool autoShown)
        {
            // At most one feedback dialog at a time: the field is cleared only by that dialog's
            // own callback.
            if (_feedbackDialog is not null)
            {
                return;
            }

            // Checked when the dialog opens and captured by the callback, so a flag set meanwhile
            // is not seen by this dialog.
            var hasBeenRevealed = _globalSettings.Breadcrumbs.Flags.HasFlag(BreadcrumbFlags.ReplacementColorFeedbackWasPrompted);
            var showInitialMessage = !hasBeenRevealed;
            
            // Passes the current edited image. The initial message shows only when the prompt was
            // never revealed and the call is automatic; FeedbackCommand passes false, so that path
            // never shows it.
            _feedbackDialog = new ColorReplacementFeedbackDialogViewModel(SymbolEditorViewModel.Image, showInitialMessage && autoShown, result =>
            {
                _dialogPresenter.CloseDialog(_feedbackDialog);
                _feedbackDialog = null;

                if (!hasBeenRevealed)
                {
                    // Set and saved only the first time, so later feedback dialogs skip this
                    // persistence step.
                    _globalSettings.Breadcrumbs.Flags |= BreadcrumbFlags.ReplacementColorFeedbackWasPrompted;
                    ((IPersistable)_globalSettings).Save(true);
                }
            });
	        _dialogPresenter.ShowDialog(new StandardDialogInfo(_feedbackDialog, null));
        }
        /// <summary>
        /// Maps the modal result onto the commands, so closing the modal and clicking the buttons
        /// reach onClose the same way. For example, Ok passes SymbolEditorViewModel.Image and
        /// Cancel passes null.
        /// </summary>
        protected override void OnClosing(ModalResult result)
        {
            switch (result)
            {
                case ModalResult.Ok:
                    SaveCommand.Execute(null);
                    break;
                case ModalResult.Cancel:
                    CancelCommand.Execute(null);
                    break;
                // Any result other than Ok or Cancel throws instead of closing silently.
                default:
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }
        
        #endregion Methods
    }
}
