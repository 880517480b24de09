/*
 * Backs a wizard page that edits a behavior-support button's label, symbol image and message. A
 * one-way binding copies Label, Image and Message from the BehaviorSupportButtonData into this
 * view model, and the Label, Image and MessageText setters write changes back to the same object,
 * so the page and the data stay in step. The class is also the delegate of its own
 * ContentEditorViewModel: it supplies the symbol picker, message text, mode and sound, and fixes
 * which editor sections are visible. Symbol auto-selection is switched on when the page opens
 * without an image and again whenever the image is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Button.Content;
using Strings = Snap.Core.Locale.Strings;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using ILanguageModel = Briteza.LanguageModel.Core.ILanguageModel;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class BehaviorSupportButtonEditorViewModel : WizardPageViewModelBase, IButtonContentSubEditorViewModelDelegate, ISymbolPickerViewModelDelegate, IImageTarget, IContentEditorVMAudioHelperDelegate
    {
        #region Constants

        /// <summary>
        /// Each entry maps a data property on the right to the view model property on the left;
        /// MessageText is fed from the data's Message.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<BehaviorSupportButtonEditorViewModel, BehaviorSupportButtonData> ButtonBindingDescription =
            new SimpleOneWayBindingDescription<BehaviorSupportButtonEditorViewModel, BehaviorSupportButtonData>
            {
                { vm => vm.Label, m => m.Label },
                { vm => vm.Image, m => m.Image },
                { vm => vm.MessageText, m => m.Message }
            };

        /// <summary>
        /// Lower bounds applied in GetTargetSize: a computed size smaller than 512 in either
        /// dimension is raised to 512.
        /// </summary>
        private const int FIRST_THEN_MIN_IMAGE_WIDTH = 512;
        private const int FIRST_THEN_MIN_IMAGE_HEIGHT = 512;

        #endregion
        
        #region Members
        
        /// <summary>
        /// Invoked from OnNavigatingFrom without a null check, so the constructor must receive a
        /// non-null action.
        /// </summary>
        private readonly Action _onNavigatingFrom;
        
        /// <summary>
        /// Cleared on disposal; the null-conditional call there keeps a repeated dispose from
        /// touching it again.
        /// </summary>
        private SimpleOneWayBindingContext<BehaviorSupportButtonEditorViewModel, BehaviorSupportButtonData> _buttonBindingContext;
        /// <summary>
        /// Read by GetTargetSize to get the current selection.
        /// </summary>
        private IPageSetEditor _editor;
        
        private IBritezaImage _image;

        private string _labelText;
        private string _messageText;

        private string _textHeadingLabel;
        private string _labelTitleText;
        private string _messageTitleText;
        private string _labelPlaceholder;
        private ContentEditorViewModel _contentEditorViewModel;
        /// <summary>
        /// Backing fields for LabelSetByUser and ActiveContentType, which are implemented
        /// explicitly and so are reachable only through IButtonContentSubEditorViewModelDelegate.
        /// </summary>
        private bool _labelSetByUser;
        private ActiveContentType _activeContentType;
        /// <summary>
        /// Within this class it is only ever set to true, in the constructor and when Image becomes
        /// null; turning it off is left to callers of the public setter.
        /// </summary>
        private bool _symbolFollowsSearchTerm;

        #endregion

        /// <summary>
        /// Resolved through the IoC container once per instance, while the instance is being
        /// constructed.
        /// </summary>
        public IBritezaImage TextImage { get; } = 
            CoreIoc.Provider.Resolve<IResourceService>().GetImage("message.emf");

        #region Constructors

        public BehaviorSupportButtonEditorViewModel(
            BehaviorSupportButtonData buttonData,
            string titleKey,
            ILanguageModel languageModel,
            Action onNavigatingFrom,
            IPageSetEditor editor,
            bool isLastPage = false)
            : base(titleKey, isLastPage)
        {
            ButtonData = buttonData;
            LanguageModel = languageModel;
            _onNavigatingFrom = onNavigatingFrom;

            _editor = editor;
            
            // The final page hides and disables Next; every other page shows and enables it.
            ShowNextButton = NextEnabled = !isLastPage;

            _buttonBindingContext = new SimpleOneWayBindingContext<BehaviorSupportButtonEditorViewModel, BehaviorSupportButtonData>(
                this,
                buttonData,
                ButtonBindingDescription,
                true);
            
            // Tested after the binding context is created, so it sees Image as the binding left
            // it.
            if (Image == null)
            {
                // If there is no image assigned from a previous use of this UI, then go into the
                // auto-select mode for the symbol search.
                SymbolFollowsSearchTerm = true;
            }

            // The content editor gets this instance as its delegate, so it reads label, image,
            // message and visibility flags from the members below; it must exist before Localize
            // runs, because Localize calls its Localize.
            ContentEditorViewModel = new ContentEditorViewModel(editor, this, null)
            {
                AutoCapitalizeText = false,
            };

            Localize();
        }

        #endregion

        public BehaviorSupportButtonData ButtonData { get; }

        public string TextHeadingLabel
        {
            get => _textHeadingLabel;
            private set
            {
                if (string.Equals(_textHeadingLabel, value, StringComparison.Ordinal)) { return; }
                _textHeadingLabel = value;
                RaisePropertyChanged(() => TextHeadingLabel);
            }
        }
        
        public string LabelTitleText
        {
            get => _labelTitleText;
            private set
            {
                if (string.Equals(_labelTitleText, value, StringComparison.Ordinal)) { return; }
                _labelTitleText = value;
                RaisePropertyChanged(() => LabelTitleText);
            }
        }
        
        public string MessageTitleText
        {
            get => _messageTitleText;
            private set
            {
                if (string.Equals(_messageTitleText, value, StringComparison.Ordinal)) { return; }
                _messageTitleText = value;
                // TextTitle reads MessageTitleText, so its change is raised as well.
                RaisePropertyChanged(() => TextTitle);
                RaisePropertyChanged(() => MessageTitleText);
            }
        }
        
        public string MessageText
        {
            get => _messageText;
            set
            {
                if (string.Equals(_messageText, value, StringComparison.Ordinal)) { return; }
                _messageText = value;
                // ActualTextValue reads MessageText, so views bound to it are notified too.
                RaisePropertyChanged(() => ActualTextValue);
                RaisePropertyChanged(() => MessageText);
                // Make sure that our button mirrors our message into the button itself.
                ButtonData.Message = _messageText;
            }
        }
        
        public string LabelPlaceholder
        {
            get => _labelPlaceholder;
            set
            {
                if (string.Equals(_labelPlaceholder, value, StringComparison.Ordinal)) { return; }
                _labelPlaceholder = value;
                RaisePropertyChanged(() => LabelPlaceholder);
            }
        }
        
        protected override void UnconventionalDispose(bool disposing)
        {
            if (disposing)
            {
                // Both references are cleared after release, so a repeated call does nothing here
                // beyond the base call.
                _buttonBindingContext?.Dispose();
                _buttonBindingContext = null;

                ContentEditorViewModel?.UnconventionalDispose();
                ContentEditorViewModel = null;
            }

            base.UnconventionalDispose(disposing);
        }

        public override void OnNavigatingFrom()
        {
            // The base handling runs before the page-specific callback.
            base.OnNavigatingFrom();
            _onNavigatingFrom();
        }

        /// <summary>
        /// Called once by the constructor; can be called again to refresh the three captions and
        /// the content editor's text.
        /// </summary>
        public override void Localize()
        {
            base.Localize();
            
            TextHeadingLabel = Strings.ContentHeader_Text;
            LabelTitleText = Strings.ContentLabel_Label;
            MessageTitleText = Strings.ContentLabel_Message;

            ContentEditorViewModel.Localize();
        }

        #region SELECTION CHANGE HANDLING

        /// <summary>
        /// Returns the language model of the first selected placement whose element is a Button, or
        /// null when there is none; other selectable items and non-Button placements are skipped.
        /// </summary>
        public static ILanguageModel SelectedButtonElementPlacementsLanguageModel(IEnumerable<ISelectable> selection)
        {
            return selection
                .OfType<ElementPlacement>()
                .Select(ep => ep.Element)
                .OfType<Snap.Core.EntityModel.Button>()
                .FirstOrDefault()?.LanguageModel;
        }

        #endregion
        
        #region IButtonContentSubEditorViewModelDelegate implementations

        public string Label
        {
            get => _labelText;
            set
            {
                // If the binding echoes the value written to ButtonData back into this setter, the
                // ordinal check returns early and ends the round trip.
                if (string.Equals(_labelText, value, StringComparison.Ordinal)) { return; }
                _labelText = value;
                // SymbolSearchTerm and FallbackTextValue both read Label, so their changes are
                // raised along with it.
                RaisePropertyChanged(() => SymbolSearchTerm);
                RaisePropertyChanged(() => FallbackTextValue);
                RaisePropertyChanged(() => MessageText);
                RaisePropertyChanged(() => ActualTextValue);
                RaisePropertyChanged(() => Label);
                
                ButtonData.Label = _labelText;
            }
        }
        
        public ContentEditorViewModel ContentEditorViewModel
        {
            get => _contentEditorViewModel;
            
            private set
            {
                if (Equals(_contentEditorViewModel, value)) { return; }
            
                _contentEditorViewModel = value;
                RaisePropertyChanged(() => ContentEditorViewModel);
            }
        }
        
        /// <summary>
        /// One instance serves both the symbol picker and the message section.
        /// </summary>
        ISymbolPickerViewModelDelegate IButtonContentSubEditorViewModelDelegate.SymbolPickerDelegate => this;
        
        IContentEditorVMAudioHelperDelegate IButtonContentSubEditorViewModelDelegate.MessageDelegate => this;
        
        /// <summary>
        /// Never assigned in this class, so it returns null; the audio cue section is hidden by
        /// ContentEditorAudioCueVisible below.
        /// </summary>
        IContentEditorVMAudioHelperDelegate IButtonContentSubEditorViewModelDelegate.AudioCueDelegate { get; }

        bool IButtonContentSubEditorViewModelDelegate.LabelSetByUser
        {
            get => _labelSetByUser;
            
            set
            {
                if (_labelSetByUser == value) { return; }
                _labelSetByUser = value;
                RaisePropertyChanged(nameof(IButtonContentSubEditorViewModelDelegate.LabelSetByUser));
            }
        }
        
        /// <summary>
        /// Fixed layout: label, symbol picker and message are shown; audio cue and active type
        /// picker are hidden.
        /// </summary>
        bool IButtonContentSubEditorViewModelDelegate.ContentEditorLabelVisible => true;
        bool IButtonContentSubEditorViewModelDelegate.ContentEditorSymbolPickerVisible => true;
        bool IButtonContentSubEditorViewModelDelegate.ContentEditorMessageVisible => true;
        bool IButtonContentSubEditorViewModelDelegate.ContentEditorAudioCueVisible => false;
        bool IButtonContentSubEditorViewModelDelegate.ContentEditorActiveTypePickerVisible => false;

        ActiveContentType IButtonContentSubEditorViewModelDelegate.ActiveContentType
        {
            get => _activeContentType;
            set
            {
                if (_activeContentType == value) { return; }
                _activeContentType = value;
                RaisePropertyChanged(nameof(IButtonContentSubEditorViewModelDelegate.ActiveContentType));
            }
        }
        
        public IBritezaImage Image
        {
            get => _image;
            set
            {
                // Compared with Equals, so assigning an equal image raises nothing and leaves
                // ButtonData alone.
                if (Equals(_image, value)) { return; }
                _image = value;
                RaisePropertyChanged(() => Image);
                ButtonData.Image = _image;

                // If we have just cleared our Image, then go back into auto-select symbol mode.
                if (_image == null)
                {
                    SymbolFollowsSearchTerm = true;
                }
            }
        }

        /// <summary>
        /// The getter returns Label. The setter stores nothing: when the value differs from Label
        /// it only raises a change, so a bound view re-reads Label.
        /// </summary>
        public string SymbolSearchTerm
        {
            get => Label;
            set
            {
                if (string.Equals(SymbolSearchTerm, value, StringComparison.Ordinal)) { return; }
                // Do not retain text that the user inputs for symbol search, or if we are
                //  returning text from search hint manager (a.k.a. auto search).
                RaisePropertyChanged(() => SymbolSearchTerm);
            }
        }

        public ILanguageModel LanguageModel { get; }
        
        public bool SymbolFollowsSearchTerm
        {
            get => _symbolFollowsSearchTerm;
            set
            {
                if (_symbolFollowsSearchTerm == value) { return; }
                _symbolFollowsSearchTerm = value;
                RaisePropertyChanged(() => SymbolFollowsSearchTerm);
            }
        }

        /// <summary>
        /// Values the symbol picker writes here are discarded.
        /// </summary>
        bool ISymbolPickerViewModelDelegate.SymbolAutoSetBySearch { set { } }
        bool ISymbolPickerViewModelDelegate.CanEditSymbol => true;
        // Not set: choosing a symbol here does not confirm the editor.
        System.Windows.Input.ICommand ISymbolPickerViewModelDelegate.SelectSymbolAndConfirm => null;

        /// <summary>
        /// Example: if the helper computes 300 by 800 for the selected placements, the result is
        /// 512 by 800.
        /// </summary>
        public BritezaSize GetTargetSize()
        {
            var result = CustomImageSizeHelper.GetTargetSize(_editor.Selection.OfType<ElementPlacement>());
            return new BritezaSize(
                Math.Max(result.Width,FIRST_THEN_MIN_IMAGE_WIDTH),
                Math.Max(result.Height,FIRST_THEN_MIN_IMAGE_HEIGHT));
        }

        public string TextTitle => MessageTitleText;
        
        public string FallbackTextValue => Label;

        /// <summary>
        /// Each read returns a new delegate, and the delegate looks up the device id from the
        /// current user's settings every time it runs, not when it is created.
        /// </summary>
        public Func<string> GetAudioPlaybackDeviceId => 
            () => CoreIoc.Provider.Resolve<IUserService>().CurrentUser.Settings.SpeechOutputDeviceId;
        
        public bool AllowText => true;
        
        /// <summary>
        /// Stored only on ButtonData; a read falls back to NoSound if ButtonData is null.
        /// </summary>
        public TextOrSoundMode Mode
        {
            get => ButtonData?.MessageMode ?? TextOrSoundMode.NoSound;
            set
            {
                if (Mode == value) { return; }
                ButtonData.MessageMode = value;
                RaisePropertyChanged(() => Mode);
            }
        }
        
        /// <summary>
        /// Alias for MessageText: setting it goes through MessageText, which also updates
        /// ButtonData.Message.
        /// </summary>
        public string ActualTextValue
        {
            get => MessageText;
            set
            {
                if (string.Equals(ActualTextValue, value, StringComparison.Ordinal)) { return; }
                MessageText = value;
                RaisePropertyChanged(() => ActualTextValue);
            }
        }
        
        /// <summary>
        /// Like Mode, this is kept only on ButtonData, and a read gives null if ButtonData is null.
        /// </summary>
        public IBritezaSound Sound
        {
            get => ButtonData?.MessageSound;
            set
            {
                if (Equals(Sound, value)) { return; }
                ButtonData.MessageSound = value;
                RaisePropertyChanged(() => Sound);
            }
        }

        #endregion
    }
}
