/*
 * Backs a dialog that shows four slots, first, next, then and last, built from a MiniSchedule
 * command. The constructor stores the command, picks an arrow image that matches the reading
 * direction of the language model's culture, and copies the command's title. It then creates one
 * selectable button view model per slot through InitializeButtons. Localize fills the four slot
 * headings from localized resources. RefreshPremiumSymbolStatus and BuildAccessibilityModel
 * forward the same call to each of the four buttons, always in first, next, then, last order.
 */
namespace Snap.Core.ViewModels.Content
{
    using System;
    using System.Collections.Generic;
    using Snap.Core.Common;
    using Snap.Core.Commands;
    using Snap.Core.EntityModel;
    using Snap.Core.Ioc;
    using Snap.Core.Locale;
    using Snap.Core.ProductManagement.Snap;
    using Snap.Core.Services;
    using Snap.Core.ViewModels.Common;
    using Briteza.Access;
    using Briteza.LanguageModel.Core;

    /// <summary>
    /// The viewmodel for the MiniScheduleView
    /// </summary>
    public sealed class MiniScheduleDialogViewModel : BehaviorSupportDialogViewModelBase
    {
        #region Fields

        /// <summary>
        /// Source of the dialog title, the per-slot button data and the SpeakHeaders flag;
        /// InitializeButtons reads it again after the constructor has stored it.
        /// </summary>
        private readonly MiniSchedule _miniScheduleCommand;

        /// <summary>
        /// Localized headings for the four slots; only Localize assigns them, so they stay null
        /// until it has run.
        /// </summary>
        private string _firstTitleText;
        private string _nextTitleText;
        private string _thenTitleText;
        private string _lastTitleText;

        /// <summary>
        /// Button view models for the four slots; InitializeButtons creates them, and afterwards
        /// they are only read or refreshed.
        /// </summary>
        private AccessibilitySelectableViewModel _firstButtonData;
        private AccessibilitySelectableViewModel _nextButtonData;
        private AccessibilitySelectableViewModel _thenButtonData;
        private AccessibilitySelectableViewModel _lastButtonData;
        #endregion

        #region Constructors

        public MiniScheduleDialogViewModel(
            MiniSchedule miniScheduleCommand,
            PageSet pageSet,
            ILanguageModel languageModel,
            Action<ModalResult> resultAction)
            : base(pageSet, languageModel, resultAction)
        {
            _miniScheduleCommand = miniScheduleCommand;

            // The resource service is taken from the global container rather than injected, so
            // CoreIoc.Provider must already be set up when this dialog is built.
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();

            // Right-to-left cultures get the mirrored arrow asset, so the arrow points in the
            // reading direction; the choice is made once here and is not revisited if the language
            // changes later.
            ArrowImage = languageModel.CultureInfo.TextInfo.IsRightToLeft
                ? resourceService.GetImage("Curved_Next_Arrow_rtl.emf")
                : resourceService.GetImage("Curved_Next_Arrow.emf");

            TitleText = miniScheduleCommand.Title;

            // Must come after _miniScheduleCommand is assigned, because InitializeButtons reads
            // the command's button data and SpeakHeaders flag.
            InitializeButtons();
        }
        #endregion
        #region Public Properties

        public string FirstTitleText
        {
            get => _firstTitleText;

            // All four heading setters compare ordinally and return early when the text is
            // unchanged, so calling Localize again with the same culture raises no change events.
            private set
            {
                if (string.Equals(_firstTitleText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _firstTitleText = value;
                RaisePropertyChanged(nameof(FirstTitleText));
            }
        }

        public string NextTitleText
        {
            get => _nextTitleText;

            private set
            {
                if (string.Equals(_nextTitleText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _nextTitleText = value;
                RaisePropertyChanged(nameof(NextTitleText));
            }
        }

        public string ThenTitleText
        {
            get => _thenTitleText;

            private set
            {
                if (string.Equals(_thenTitleText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _thenTitleText = value;
                RaisePropertyChanged(nameof(ThenTitleText));
            }
        }

        public string LastTitleText
        {
            get => _lastTitleText;

            private set
            {
                if (string.Equals(_lastTitleText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _lastTitleText = value;
                RaisePropertyChanged(nameof(LastTitleText));
            }
        }

        public AccessibilitySelectableViewModel FirstButtonData
        {
            get => _firstButtonData;

            private set
            {
                // Storing a value that is already equal to the current one raises no change
                // notification; the same rule holds for the other three button setters.
                if (Equals(_firstButtonData, value))
                {
                    return;
                }
                _firstButtonData = value;
                RaisePropertyChanged(nameof(FirstButtonData));
            }
        }

        public AccessibilitySelectableViewModel NextButtonData
        {
            get => _nextButtonData;

            private set
            {
                if (Equals(_nextButtonData, value))
                {
                    return;
                }
                _nextButtonData = value;
                RaisePropertyChanged(nameof(NextButtonData));
            }
        }

        public AccessibilitySelectableViewModel ThenButtonData
        {
            get => _thenButtonData;

            private set
            {
                if (Equals(_thenButtonData, value))
                {
                    return;
                }
                _thenButtonData = value;
                RaisePropertyChanged(nameof(ThenButtonData));
            }
        }

        public AccessibilitySelectableViewModel LastButtonData
        {
            get => _lastButtonData;

            private set
            {
                if (Equals(_lastButtonData, value))
                {
                    return;
                }
                _lastButtonData = value;
                RaisePropertyChanged(nameof(LastButtonData));
            }
        }
        /// <summary>
        /// Fixed in the constructor from the culture's reading direction; it has no setter.
        /// </summary>
        public IBritezaImage ArrowImage { get; }

        #endregion

        #region Public Methods

        public override void Localize()
        {
            // Base localization runs first. The four headings are then looked up with this
            // dialog's own language model culture, not a global culture.
            base.Localize();

            FirstTitleText = Localizer.Instance.Localize("First", this.LanguageModel.CultureInfo);
            NextTitleText = Localizer.Instance.Localize("MiniScheduleNext", this.LanguageModel.CultureInfo);
            ThenTitleText = Localizer.Instance.Localize("MiniScheduleThen", this.LanguageModel.CultureInfo);
            LastTitleText = Localizer.Instance.Localize("Last", this.LanguageModel.CultureInfo);
        }

        /// <inheritdoc />
        public override void RefreshPremiumSymbolStatus(SnapProduct associatedProduct, bool enabled)
        {
            // The null-conditional calls skip any slot whose button view model has not been
            // assigned yet, instead of throwing.
            FirstButtonData?.RefreshPremiumSymbolStatus(associatedProduct, enabled);
            NextButtonData?.RefreshPremiumSymbolStatus(associatedProduct, enabled);
            ThenButtonData?.RefreshPremiumSymbolStatus(associatedProduct, enabled);
            LastButtonData?.RefreshPremiumSymbolStatus(associatedProduct, enabled);
        }

        public override void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
        {
            // Base items go into the list first, so the four slot buttons follow them in order;
            // AddToModelIfActive decides for each button whether it is added.
            base.BuildAccessibilityModel(model, grouped);

            AddToModelIfActive(FirstButtonData, model);
            AddToModelIfActive(NextButtonData, model);
            AddToModelIfActive(ThenButtonData, model);
            AddToModelIfActive(LastButtonData, model);
        }

        #endregion Public Methods

        #region Non-Public Methods
        /// <summary>
        /// Builds each slot's button from the command's matching button data, together with the
        /// command's shared SpeakHeaders flag and that slot's current heading text.
        /// </summary>
        private void InitializeButtons()
        {
            FirstButtonData = InitializeButton(_miniScheduleCommand.FirstButtonData, _miniScheduleCommand.SpeakHeaders, FirstTitleText);
            NextButtonData = InitializeButton(_miniScheduleCommand.NextButtonData, _miniScheduleCommand.SpeakHeaders, NextTitleText);
            ThenButtonData = InitializeButton(_miniScheduleCommand.ThenButtonData, _miniScheduleCommand.SpeakHeaders, ThenTitleText);
            LastButtonData = InitializeButton(_miniScheduleCommand.LastButtonData, _miniScheduleCommand.SpeakHeaders, LastTitleText);
        }
        #endregion



    }
}
