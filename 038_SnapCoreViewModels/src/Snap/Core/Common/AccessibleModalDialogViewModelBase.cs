using System;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Briteza.Access;

namespace Snap.Core.Common
{
    /// <summary>
    /// Provides a base class for modal popups that include a title and Ok/Cancel buttons.
    /// </summary>
    public abstract class AccessibleModalDialogViewModelBase
        : AccessibleDialogViewModelBase, 
          ILocalizable
    {
        private string _titleText;
        private bool _okButtonVisible;
        private bool _cancelButtonVisible;
        /// <summary>
        /// OK starts enabled until a subclass turns it off. Both buttons start hidden and must be
        /// shown by subclasses.
        /// </summary>
        private bool _okButtonCanExecute = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessibleModalDialogViewModelBase"/>
        /// class.
        /// </summary>
        /// <param name="pageSetViewModel">
        /// The <see cref="PageSetViewModel"/> in which the associated view will appear.
        /// </param>
        /// <param name="resultAction">
        /// An <see cref="Action{T}"/> to be invoked on dismissal of the view of the view model of 
        /// this class.
        /// </param>
        protected AccessibleModalDialogViewModelBase(PageSetViewModel pageSetViewModel,
                                                     Action<ModalResult> resultAction)
            : base(pageSetViewModel.PageSet, resultAction)
        {
            // pageSetViewModel must be non-null, because it is dereferenced in the base
            // constructor call before this body runs.
            PageSetViewModel = pageSetViewModel;

            // The can-execute check reads OkButtonCanExecute on every query. A change reaches the
            // view only when the setter raises CanExecuteChanged.
            OkButtonData = new AccessibilitySelectableViewModel
            {
                PageSet = pageSetViewModel.PageSet,
                SingleTappedCommand = new BritezaCommand(() => Close(ModalResult.Ok), () => OkButtonCanExecute),
                AudioCueLanguage = LocalizationCulture.Name,
                WillChangeScreen = true
            };

            CancelButtonData = new AccessibilitySelectableViewModel
            {
                PageSet = pageSetViewModel.PageSet,
                SingleTappedCommand = new BritezaCommand(() => Close(ModalResult.Cancel)),
                AudioCueLanguage = LocalizationCulture.Name,
                WillChangeScreen = true
            };

            // Localize is virtual and called from this constructor. An override runs before the
            // derived constructor body, so derived fields still hold their defaults.
            Localize();
        }

        /// <summary>
        /// Gets the <see cref="PageSetViewModel"/> in which the associated view will appear.
        /// </summary>
        public PageSetViewModel PageSetViewModel { get; }

        /// <summary>
        /// Gets or sets the text title to be shown to the user.
        /// </summary>
        public string TitleText
        {
            get => _titleText;
            protected set
            {
                // Ordinal comparison. No notification is raised when the value is unchanged.
                if (string.Equals(_titleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _titleText = value;
                RaisePropertyChanged(nameof(TitleText));
            }
        }

        /// <summary>
        /// Gets the data to display the Ok button.
        /// </summary>
        public AccessibilitySelectableViewModel OkButtonData { get; }

        /// <summary>
        /// Gets the data to display the Cancel button.
        /// </summary>
        public AccessibilitySelectableViewModel CancelButtonData { get; }

        /// <summary>
        /// Gets or sets a boolean value indicating whether the Ok button should be visible.
        /// </summary>
        public bool OkButtonVisible
        {
            get => _okButtonVisible;
            protected set
            {
                if (_okButtonVisible == value)
                {
                    return;
                }

                _okButtonVisible = value;
                RaisePropertyChanged(nameof(OkButtonVisible));
            }
        }

        /// <summary>
        /// Gets or sets a boolean value indicating whether the Cancel button should be visible.
        /// </summary>
        public bool CancelButtonVisible
        {
            get => _cancelButtonVisible;
            protected set
            {
                if (_cancelButtonVisible == value)
                {
                    return;
                }

                _cancelButtonVisible = value;
                RaisePropertyChanged(nameof(CancelButtonVisible));
            }
        }

        /// <summary>
        /// An override that skips this base setter also skips the CanExecuteChanged raise, so the
        /// OK button would not refresh.
        /// </summary>
        protected virtual bool OkButtonCanExecute
        {
            get => _okButtonCanExecute;
            set
            {
                if (_okButtonCanExecute == value)
                {
                    return;
                }

                _okButtonCanExecute = value;
                RaisePropertyChanged(nameof(OkButtonCanExecute));

                // The command is re-evaluated between a Loading and a Visible page state, so page
                // listeners see the refresh wrapped in those two notifications.
                PageSetViewModel.NotifyPageUiStateChanged(PageUiState.Loading, PageType.None);
                OkButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();
                PageSetViewModel.NotifyPageUiStateChanged(PageUiState.Visible, PageType.None);
            }
        }

        /// <inheritdoc/>
        public virtual void Localize()
        {
            // Labels use the culture fixed at construction, even if Localize is called again after
            // the locale changes.
            OkButtonData.Label = Localizer.Instance.Localize("GenericOK", LocalizationCulture);
            CancelButtonData.Label = Localizer.Instance.Localize("GenericCancel", LocalizationCulture);
        }

        public override void BuildAccessibilityModel(System.Collections.Generic.List<IAccessibilityItem> model,
                                                     bool grouped)
        {
            // The base adds the exit button first, so the model order is exit, OK, Cancel. OK and
            // Cancel are added only when active and laid out.
            base.BuildAccessibilityModel(model, grouped);

            AddToModelIfActive(OkButtonData, model);
            AddToModelIfActive(CancelButtonData, model);
        }
    }
}
