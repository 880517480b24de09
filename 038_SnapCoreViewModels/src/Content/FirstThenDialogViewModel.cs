/*
 * Dialog view model for a first/then command: it shows a title, two selectable buttons labelled
 * "First" and "Then", and an arrow image between them. The constructor reads the command's title,
 * picks the arrow image from the language's text direction, and builds both buttons from the
 * command's button data. Localize fills the two header labels for the language model's culture.
 * The two buttons are also passed on for premium-symbol refreshes and added to the accessibility
 * model after the base dialog's items.
 */
using System.Collections.Generic;

using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;

using Briteza.Access;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Content
{
    public sealed class FirstThenDialogViewModel : BehaviorSupportDialogViewModelBase
    {
        /// <summary>
        /// Kept so that InitializeButtons can read the button data and the SpeakHeaders flag after
        /// the constructor stores it.
        /// </summary>
        private readonly FirstThen _firstThenCommand;

        public FirstThenDialogViewModel(FirstThen firstThenCommand, PageSet pageSet, ILanguageModel languageModel,
            System.Action<ModalResult> resultAction) : base(pageSet, languageModel, resultAction)
        {
            // Resolved from the global container when the dialog is constructed, and used only to
            // load the arrow image.
            var resourceSvc = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.Services.IResourceService>();

            // A right-to-left culture gets the left-pointing arrow, so the arrow always points
            // from the "First" button toward the "Then" button in reading order.
            ArrowImage = (languageModel.CultureInfo.TextInfo.IsRightToLeft)
                ? resourceSvc.GetImage("grey_arrow_left.emf")
                : resourceSvc.GetImage("grey_arrow_right.emf");

            _firstThenCommand = firstThenCommand;
            TitleText = firstThenCommand.Title;
            // The buttons are built after the command field is set, since InitializeButtons reads
            // it; each button receives whatever FirstTitleText or ThenTitleText holds at this
            // moment.
            InitializeButtons();
        }

        #region Bindables

        private string _firstTitleText;
        private string _thenTitleText;
        private AccessibilitySelectableViewModel _firstButtonData;
        private AccessibilitySelectableViewModel _thenButtonData;

        public string FirstTitleText
        {
            get => _firstTitleText;
            private set
            {
                // An equal string skips the notification, so repeated Localize calls raise nothing
                // unless the text changes.
                if (string.Equals(_firstTitleText, value))
                {
                    return;
                }

                _firstTitleText = value;
                RaisePropertyChanged(PropertyChangedArgs.FirstTitleText);
            }
        }

        public string ThenTitleText
        {
            get => _thenTitleText;
            private set
            {
                if (string.Equals(_thenTitleText, value))
                {
                    return;
                }

                _thenTitleText = value;
                RaisePropertyChanged(PropertyChangedArgs.ThenTitleText);
            }
        }

        public AccessibilitySelectableViewModel FirstButtonData
        {
            get => _firstButtonData;
            private set
            {
                if (Equals(_firstButtonData, value))
                {
                    return;
                }

                _firstButtonData = value;
                RaisePropertyChanged(PropertyChangedArgs.FirstButtonData);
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
                RaisePropertyChanged(PropertyChangedArgs.ThenButtonData);
            }
        }

        public Snap.Core.Common.IBritezaImage ArrowImage { get; }
        #endregion Bindables


        /// <summary>
        /// The base dialog is localized first, then both headers are looked up with the keys
        /// "First" and "Then" in the language model's culture rather than the UI culture.
        /// </summary>
        public override void Localize()
        {
            base.Localize();
            FirstTitleText = Snap.Core.Locale.Localizer.Instance.Localize("First", LanguageModel.CultureInfo);
            ThenTitleText = Snap.Core.Locale.Localizer.Instance.Localize("Then", LanguageModel.CultureInfo);
        }

        /// <summary>
        /// The null-conditionals make this a no-op for any button that has not been built yet.
        /// </summary>
        public override void RefreshPremiumSymbolStatus(Snap.Core.ProductManagement.Snap.SnapProduct associatedProduct, bool enabled)
        {
            FirstButtonData?.RefreshPremiumSymbolStatus(associatedProduct, enabled);
            ThenButtonData?.RefreshPremiumSymbolStatus(associatedProduct, enabled);
        }

        /// <summary>
        /// Base items are added first, then the First button, then the Then button, which sets
        /// their order in the accessibility list; each button is added only if it is active.
        /// </summary>
        public override void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
        {
            base.BuildAccessibilityModel(model, grouped);
            AccessibleDialogViewModelBase.AddToModelIfActive(FirstButtonData, model);
            AccessibleDialogViewModelBase.AddToModelIfActive(ThenButtonData, model);
        }

        private void InitializeButtons()
        {
            FirstButtonData = InitializeButton(_firstThenCommand.FirstButtonData,
                _firstThenCommand.SpeakHeaders, FirstTitleText);
            ThenButtonData = InitializeButton(_firstThenCommand.ThenButtonData,
                _firstThenCommand.SpeakHeaders, ThenTitleText);
        }

        /// <summary>
        /// The change notifications this view model raises, one shared instance per property.
        /// </summary>
        private static class PropertyChangedArgs
        {
            public static readonly System.ComponentModel.PropertyChangedEventArgs FirstButtonData = new System.ComponentModel.PropertyChangedEventArgs(nameof(FirstButtonData));
            public static readonly System.ComponentModel.PropertyChangedEventArgs FirstTitleText = new System.ComponentModel.PropertyChangedEventArgs(nameof(FirstTitleText));
            public static readonly System.ComponentModel.PropertyChangedEventArgs ThenButtonData = new System.ComponentModel.PropertyChangedEventArgs(nameof(ThenButtonData));
            public static readonly System.ComponentModel.PropertyChangedEventArgs ThenTitleText = new System.ComponentModel.PropertyChangedEventArgs(nameof(ThenTitleText));
        }
    }
}
