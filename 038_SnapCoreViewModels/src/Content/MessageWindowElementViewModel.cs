/*
 * Adapts a message window element from the page model into one of two display view models, symbol
 * or plain text, and keeps that view model in step with its settings. Five static binding
 * descriptions map user settings, page set, page, element and grid values onto private properties,
 * and Initialize creates one binding context for each description. When a property setter sees a
 * real change, it stores the value and calls Invalidate. Invalidate picks or rebuilds the inner
 * MessageWindowViewModel and copies every current value onto it. Tap commands, accessibility
 * members and SpeakButtonVisible are forwarded to that inner view model, with fallbacks while none
 * exists.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.LanguageModel.Core;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using PropertyChanged;

namespace Snap.Core.ViewModels.Content
{
    /// <summary>
    /// Fody's PropertyChanged weaver adds INotifyPropertyChanged and change notifications to the
    /// properties. MessageWindowViewModel is marked DoNotNotify, so Invalidate announces its
    /// replacement itself.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public sealed class MessageWindowElementViewModel : IElementViewModel<MessageWindowElement>, IAccessibilitySelectable, IGazeSelectionAccessibilitySelectable
    {
        /// <summary>
        /// Passed to each inner message window view model that Invalidate creates.
        /// </summary>
        private readonly IDialogPresenter _dialogPresenter;

        /// <summary>
        /// Bounds reported while no inner view model exists; a single static instance shared by all
        /// view models.
        /// </summary>
        private static readonly BritezaAccessRect EmptyAccessRect = new BritezaAccessRect();

        /// <summary>
        /// Each entry pairs a private property of this view model with the source property whose
        /// value is pushed into it. The descriptions are static and shared, and only the binding
        /// contexts are per instance.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<MessageWindowElementViewModel, UserSettings> UserSettingsBindingDescription =
            new SimpleOneWayBindingDescription<MessageWindowElementViewModel, UserSettings>
            {
                {vm => vm.UserShowSymbols, m => m.SymbolateMessageWindow},
                {vm => vm.UserAlwaysShowMessageWindowCaret, m => m.AlwaysShowMessageWindowCaret}
            };

        /// <summary>
        /// Page set values are the fallback styling: in Invalidate, element colors win over the
        /// text and background colors here.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<MessageWindowElementViewModel, IPageSet> PageSetBindingDescription =
            new SimpleOneWayBindingDescription<MessageWindowElementViewModel, IPageSet>
            {
                {vm => vm.PageSetTextColor, m => m.MessageWindowTextColor},
                {vm => vm.PageSetBackgroundColor, m => m.MessageWindowBackgroundColor},
                {vm => vm.PageSetHighlightColor, m => m.MessageWindowHighlightColor},
                {vm => vm.PageSetFontSize, m => m.MessageWindowFontSize},
                {vm => vm.PageSetFontFamily, m => m.MessageWindowFontFamily},
                {vm => vm.PageSetFontStyle, m => m.MessageWindowFontStyle},
                {vm => vm.PageSetLabelAboveSymbol, m => m.MessageWindowLabelAboveSymbol},
            };

        /// <summary>
        /// A change of page language only triggers Invalidate, which reads Page.LanguageModel
        /// directly rather than this value.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<MessageWindowElementViewModel, Page> PageBindingDescription =
            new SimpleOneWayBindingDescription<MessageWindowElementViewModel, Page>
            {
                {vm => vm.PageLanguage, m => m.Language}
            };

        /// <summary>
        /// UseSymbols is a nullable bool, where null defers to the user setting, and non-null
        /// element colors override the page set colors.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<MessageWindowElementViewModel, MessageWindowElement> ElementBindingDescription =
            new SimpleOneWayBindingDescription<MessageWindowElementViewModel, MessageWindowElement>
            {
                {vm => vm.ElementShowSymbols, m => m.UseSymbols},
                {vm => vm.ElementForegroundColor, m => m.ForegroundColor},
                {vm => vm.ElementBackgroundColor, m => m.BackgroundColor},
                {vm => vm.ElementAudioCue, m => m.AudioCue},
                {vm => vm.ElementAudioCueRecording, m => m.AudioCueRecording},
                {vm => vm.ElementUseAudioCueRecording, m => m.UseAudioCueRecording},
                {vm => vm.ElementLanguage, m => m.Language},
            };
        
        /// <summary>
        /// Both lambdas are named vm, but the right one reads the GridViewModel. Mode and page
        /// background come from the grid here, not from the page.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<MessageWindowElementViewModel, GridViewModel> GridBindingDescription =
            new SimpleOneWayBindingDescription<MessageWindowElementViewModel, GridViewModel>
            {
                {vm => vm.GridLayoutValues, vm => vm.GridLayoutValues},
                {vm => vm.PageSetMode, m => m.Mode},
                {vm => vm.PageBackgroundColor, m => m.BackgroundColor},
            };

        private string _elementAudioCue;
        private IBritezaSound _elementAudioCueRecording;
        private BritezaColor _elementBackgroundColor;
        private SimpleOneWayBindingContext<MessageWindowElementViewModel, MessageWindowElement> _elementBindingContext;
        private BritezaColor _elementForegroundColor;
        private string _elementLanguage;
        private bool? _elementShowSymbols;
        private bool? _elementUseAudioCueRecording;
        private SimpleOneWayBindingContext<MessageWindowElementViewModel, GridViewModel> _gridBindingContext;
        private IGridLayoutValues _gridLayoutValues;
        /// <summary>
        /// While true, Invalidate returns at once; it is set only during Initialize.
        /// </summary>
        private bool _initializing;

        private BritezaColor _pageBackgroundColor;
        private SimpleOneWayBindingContext<MessageWindowElementViewModel, Page> _pageBindingContext;
        private string _pageLanguage;
        private BritezaColor _pageSetBackgroundColor;
        private SimpleOneWayBindingContext<MessageWindowElementViewModel, IPageSet> _pageSetBindingContext;
        private string _pageSetFontFamily;
        private float _pageSetFontSize;
        private BritezaFontStyle _pageSetFontStyle;
        private BritezaColor _pageSetHighlightColor;
        private bool _pageSetLabelAboveSymbol;
        private PageSetMode _pageSetMode;
        private BritezaColor _pageSetTextColor;
        private bool _speakButtonVisible;
        private bool _userAlwaysShowMessageWindowCaret;

        private SimpleOneWayBindingContext<MessageWindowElementViewModel, UserSettings> _userSettingsBindingContext;
        private bool _userShowSymbols;

        /// <summary>
        /// Only stores the dependencies; nothing is bound and no inner view model exists until
        /// Initialize is called.
        /// </summary>
        public MessageWindowElementViewModel(GridElementViewModel parent, MessageWindowElement model, IDialogPresenter dialogPresenter)
        {
            _dialogPresenter = dialogPresenter;
            Parent = parent;
            Model = model;
        }

        public ICommand Tapped { get; private set; }

        public ICommand DoubleTapped { get; private set; }

        /// <summary>
        /// Null until the first Invalidate after Initialize, and replaced whenever the symbol
        /// choice flips.
        /// </summary>
        [DoNotNotify]
        public MessageWindowViewModel MessageWindowViewModel { get; set; }

        public PageSetMode PageSetMode
        {
            get { return _pageSetMode; }
            set
            {
                // The equality guard stops a repeated push of the same value from running
                // Invalidate and copying every setting again. The same pattern holds for each
                // setter below that calls SetProperty.
                if (_pageSetMode == value)
                    return;
                SetProperty(ref _pageSetMode, value);
            }
        }

        public BritezaColor PageBackgroundColor
        {
            get { return _pageBackgroundColor; }
            set
            {
                if (Equals(_pageBackgroundColor, value))
                    return;
                SetProperty(ref _pageBackgroundColor, value);
            }
        }

        public bool SpeakButtonVisible
        {
            get { return _speakButtonVisible; }
            set
            {
                // Unlike the other setters, this does not run Invalidate: it forwards the value
                // straight to the inner view model when one exists. Invalidate copies the stored
                // value onto any new inner view model, so the value survives a rebuild.
                if (value == _speakButtonVisible)
                    return;
                _speakButtonVisible = value;
                
                if (MessageWindowViewModel != null)
                    MessageWindowViewModel.SpeakButtonVisible = _speakButtonVisible;
            }
        }

        public bool IsSingleRow
        {
            // True only when the parent grid element spans exactly one row: RowSpan 1 gives true,
            // 2 gives false.
            get { return Parent.GridSpan.RowSpan == 1; }
        }

        private GridElementViewModel Parent { get; }

        /// <summary>
        /// The grid holding the parent element; it and its page layout must already be set when
        /// Initialize and Invalidate run.
        /// </summary>
        private GridViewModel GridViewModel
        {
            get { return Parent.Parent; }
        }

        private Page Page
        {
            get { return GridViewModel.PageLayout.Page; }
        }

        /// <summary>
        /// Consulted only when ElementShowSymbols is null.
        /// </summary>
        private bool UserShowSymbols
        {
            get { return _userShowSymbols; }
            set
            {
                if (_userShowSymbols == value)
                    return;
                SetProperty(ref _userShowSymbols, value);
            }
        }

        private bool UserAlwaysShowMessageWindowCaret
        {
            get { return _userAlwaysShowMessageWindowCaret; }
            set
            {
                if (_userAlwaysShowMessageWindowCaret == value)
                    return;
                SetProperty(ref _userAlwaysShowMessageWindowCaret, value);
            }
        }

        private BritezaColor PageSetTextColor
        {
            get { return _pageSetTextColor; }
            set
            {
                if (Equals(_pageSetTextColor, value))
                    return;
                SetProperty(ref _pageSetTextColor, value);
            }
        }

        private BritezaColor PageSetBackgroundColor
        {
            get { return _pageSetBackgroundColor; }
            set
            {
                if (Equals(_pageSetBackgroundColor, value))
                    return;
                SetProperty(ref _pageSetBackgroundColor, value);
            }
        }

        private BritezaColor PageSetHighlightColor
        {
            get { return _pageSetHighlightColor; }
            set
            {
                if (Equals(_pageSetHighlightColor, value))
                    return;
                SetProperty(ref _pageSetHighlightColor, value);
            }
        }

        private float PageSetFontSize
        {
            get { return _pageSetFontSize; }
            set
            {
                if (_pageSetFontSize == value)
                    return;
                SetProperty(ref _pageSetFontSize, value);
            }
        }

        private string PageSetFontFamily
        {
            get { return _pageSetFontFamily; }
            set
            {
                // The static string.Equals is ordinal and treats two nulls as equal, so a
                // null-to-null push is ignored.
                if (string.Equals(_pageSetFontFamily, value))
                    return;
                SetProperty(ref _pageSetFontFamily, value);
            }
        }

        private BritezaFontStyle PageSetFontStyle
        {
            get { return _pageSetFontStyle; }
            set
            {
                if (_pageSetFontStyle == value)
                    return;
                SetProperty(ref _pageSetFontStyle, value);
            }
        }

        private bool PageSetLabelAboveSymbol
        {
            get { return _pageSetLabelAboveSymbol; }
            set
            {
                if (_pageSetLabelAboveSymbol == value)
                    return;
                SetProperty(ref _pageSetLabelAboveSymbol, value);
            }
        }

        private string PageLanguage
        {
            get { return _pageLanguage; }
            set
            {
                if (string.Equals(_pageLanguage, value))
                    return;
                SetProperty(ref _pageLanguage, value);
            }
        }

        private bool? ElementShowSymbols
        {
            get { return _elementShowSymbols; }
            set
            {
                // object.Equals treats null against null as equal but null against false as a
                // change. Such a change runs Invalidate and can flip the symbol choice when the
                // user setting differs.
                if (Equals(_elementShowSymbols, value))
                    return;
                SetProperty(ref _elementShowSymbols, value);
            }
        }

        private BritezaColor ElementForegroundColor
        {
            get { return _elementForegroundColor; }
            set
            {
                if (Equals(_elementForegroundColor, value))
                    return;
                SetProperty(ref _elementForegroundColor, value);
            }
        }

        private BritezaColor ElementBackgroundColor
        {
            get { return _elementBackgroundColor; }
            set
            {
                if (Equals(_elementBackgroundColor, value))
                    return;
                SetProperty(ref _elementBackgroundColor, value);
            }
        }

        private string ElementAudioCue
        {
            get { return _elementAudioCue; }
            set
            {
                if (string.Equals(_elementAudioCue, value))
                    return;
                SetProperty(ref _elementAudioCue, value);
            }
        }

        private IBritezaSound ElementAudioCueRecording
        {
            get { return _elementAudioCueRecording; }
            set
            {
                if (Equals(_elementAudioCueRecording, value))
                    return;
                SetProperty(ref _elementAudioCueRecording, value);
            }
        }

        private bool? ElementUseAudioCueRecording
        {
            get { return _elementUseAudioCueRecording; }
            set
            {
                if (Equals(_elementUseAudioCueRecording, value))
                    return;
                SetProperty(ref _elementUseAudioCueRecording, value);
            }
        }

        private string ElementLanguage
        {
            get { return _elementLanguage; }
            set
            {
                if (string.Equals(_elementLanguage, value))
                    return;
                SetProperty(ref _elementLanguage, value);
            }
        }

        private IGridLayoutValues GridLayoutValues
        {
            get { return _gridLayoutValues; }
            set
            {
                if (Equals(_gridLayoutValues, value))
                    return;
                SetProperty(ref _gridLayoutValues, value);
            }
        }

        /// <summary>
        /// Releases the binding contexts through Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public MessageWindowElement Model { get; }
        IElement IElementViewModel.Model
        {
            get { return Model; }
        }

        public bool CanMove
        {
            get { return true; }
        }

        public bool CaregiverAccessible
        {
            // A null inner view model reads as false, since null == true is false.
            get { return MessageWindowViewModel?.CaregiverAccessible == true; }
        }

        public bool PauseAccessible
        {
            get { return MessageWindowViewModel?.PauseAccessible == true; }
        }

        public AccessibilityState AccessibilityState
        {
            // Reports Inactive while no inner view model exists.
            get { return MessageWindowViewModel?.AccessibilityState ?? AccessibilityState.Inactive; }
        }

        public BritezaAccessRect AccessibilityBounds
        {
            get { return MessageWindowViewModel?.AccessibilityBounds ?? EmptyAccessRect; }
            set
            {
                // Compares with the current bounds, which are EmptyAccessRect when there is no
                // inner view model; in that case the new value is not stored anywhere.
                if (EqualityComparer<BritezaAccessRect>.Default.Equals(AccessibilityBounds, value))
                    return;
                if (MessageWindowViewModel != null)
                    MessageWindowViewModel.AccessibilityBounds = value;
            }
        }

        /// <summary>
        /// Must run once after construction, when Parent, its grid, the page and the page set's
        /// user are all set, because each binding context reads from them. _initializing makes
        /// Invalidate return early while the contexts are built, so values they push do not build
        /// the inner view model piecemeal. The single Invalidate at the end then creates it with
        /// the full state.
        /// </summary>
        public void Initialize()
        {
            _initializing = true;

            // CanTap always allows the command; OnTapped decides what happens by page mode.
            Tapped = new BritezaCommand(OnTapped, CanTap);

            DoubleTapped = new BritezaCommand(OnDoubleTapped, CanDoubleTap);

            _userSettingsBindingContext = new SimpleOneWayBindingContext<MessageWindowElementViewModel, UserSettings>(this, Page.PageSet.User.Settings,
                UserSettingsBindingDescription, true);

            _pageSetBindingContext = new SimpleOneWayBindingContext<MessageWindowElementViewModel, IPageSet>(this, Page.PageSet,
                PageSetBindingDescription, true);

            _pageBindingContext = new SimpleOneWayBindingContext<MessageWindowElementViewModel, Page>(this, Page, PageBindingDescription,
                true);

            _elementBindingContext = new SimpleOneWayBindingContext<MessageWindowElementViewModel, MessageWindowElement>(this, Model,
                ElementBindingDescription, true);

            _gridBindingContext = new SimpleOneWayBindingContext<MessageWindowElementViewModel, GridViewModel>(this, GridViewModel, GridBindingDescription, true);

            _initializing = false;

            Invalidate();
        }

        /// <summary>
        /// These three calls do nothing while no inner view model exists, and in that case
        /// postSelectionAction and finished are never invoked.
        /// </summary>
        public void AccessibilitySelect(bool animateSelection, Action postSelectionAction = null)
        {
            MessageWindowViewModel?.AccessibilitySelect(animateSelection, postSelectionAction);
        }

        public void AccessibilityHighlight(HighlightInfo highlightInfo)
        {
            MessageWindowViewModel?.AccessibilityHighlight(highlightInfo);
        }

        public void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished)
        {
            MessageWindowViewModel?.PlayAccessibilityCue(options, finished);
        }

        /// <summary>
        /// Null when there is no inner view model, as is WeightOnly.
        /// </summary>
        public int? CustomDwellTime
        {
            get { return MessageWindowViewModel?.CustomDwellTime; }
        }

        public bool? WeightOnly
        {
            get { return MessageWindowViewModel?.WeightOnly; }
        }

        /// <summary>
        /// Stores the value and refreshes the inner view model; it does not check for a change, so
        /// every caller checks first.
        /// </summary>
        private void SetProperty<T>(ref T property, T value)
        {
            property = value;
            Invalidate();
        }

        /// <summary>
        /// Derives the wanted mode from ElementShowSymbols, falling back to UserShowSymbols, and
        /// compares it with the type of the current inner view model. Example: element null, user
        /// true, current plaintext gives symbolMode false and shouldShowSymbols true. The plaintext
        /// view model is then disposed, a symbol one is created and PropertyChanged is raised. With
        /// the element set to false, the plaintext one is kept and only its values are refreshed.
        /// </summary>
        private void Invalidate()
        {
            if (_initializing)
                return;

            var symbolMode = MessageWindowViewModel is SymbolMessageWindowViewModel;
            bool shouldShowSymbols = ElementShowSymbols ?? UserShowSymbols;
            // Captured before disposal; it is also true on the first run, when no inner view model
            // exists yet.
            bool viewModelChanged = MessageWindowViewModel == null || shouldShowSymbols != symbolMode;
            if (shouldShowSymbols != symbolMode)
            {
                // The old view model is disposed before the reference is dropped.
                MessageWindowViewModel?.Dispose();
                MessageWindowViewModel = null;
            }

            if (MessageWindowViewModel == null)
            {
                if (shouldShowSymbols)
                    MessageWindowViewModel = new SymbolMessageWindowViewModel(GridViewModel.PageSetViewModel, _dialogPresenter);
                else
                    MessageWindowViewModel = new PlaintextMessageWindowViewModel(GridViewModel.PageSetViewModel, _dialogPresenter);
            }

            // Every value is copied on every call, not just the changed one, so a newly created
            // view model receives the full state.
            MessageWindowViewModel.GridLayoutValues = GridLayoutValues;
            MessageWindowViewModel.ModelFontFamily = PageSetFontFamily;
            MessageWindowViewModel.FontStyle = PageSetFontStyle;
            MessageWindowViewModel.FontSize = PageSetFontSize;
            MessageWindowViewModel.LabelAboveSymbol = PageSetLabelAboveSymbol;
            MessageWindowViewModel.HighlightColor = PageSetHighlightColor;
            // A null element color falls back to the page set color, then to black for text or
            // white for the background.
            MessageWindowViewModel.TextColor = ElementForegroundColor ?? PageSetTextColor ?? BritezaColors.Black;
            MessageWindowViewModel.BackgroundColor = ElementBackgroundColor ?? PageSetBackgroundColor ?? BritezaColors.White;
            MessageWindowViewModel.PageBackgroundColor = PageBackgroundColor;
            MessageWindowViewModel.SpeakButtonVisible = SpeakButtonVisible;
            MessageWindowViewModel.PageSetMode = PageSetMode;
            MessageWindowViewModel.AlwaysShowMessageWindowCaret = UserAlwaysShowMessageWindowCaret;

            // Both language models are read on each call, and the element's is used only when its
            // Language is non-null. The cast throws if Model is not a PersistedElement.
            ILanguageModel panelLanguage = Page.LanguageModel, elementLanguage = ((PersistedElement)Model).LanguageModel,
                languageModel = ElementLanguage != null ? elementLanguage : panelLanguage;
            // The same culture localizes the default audio cue below.
            MessageWindowViewModel.LocalizationCultureInfo = languageModel.CultureInfo;

            // A recording takes precedence when the element asks for it, and the text cue is then
            // cleared. Otherwise a non-blank text cue, or else the default cue, is used and any
            // recording is cleared.
            if (ElementUseAudioCueRecording == true)
            {
                MessageWindowViewModel.AudioCue = null;
                MessageWindowViewModel.AudioCueRecording = ElementAudioCueRecording;
            }
            else if (!string.IsNullOrWhiteSpace(ElementAudioCue))
            {
                MessageWindowViewModel.AudioCue = ElementAudioCue;
                MessageWindowViewModel.AudioCueRecording = null;
            }
            else
            {
                // The default cue text is the "MessageWindowCue" resource, localized in the chosen
                // language model's culture.
                MessageWindowViewModel.AudioCue = Localizer.Instance.Localize("MessageWindowCue", languageModel.CultureInfo);
                MessageWindowViewModel.AudioCueRecording = null;
            }

            // Raised only when the inner view model was created or replaced, since DoNotNotify
            // keeps this property out of woven notifications.
            if (viewModelChanged)
                this.SafeRaisePropertyChanged(nameof(MessageWindowViewModel));
        }

        /// <summary>
        /// In Edit mode a tap selects the parent grid element for editing, and in CopyTo mode taps
        /// are ignored. In any other mode the tap runs the inner view model's single tap command,
        /// when both the view model and the command exist.
        /// </summary>
        private void OnTapped()
        {
            if (Page.Mode == PageSetMode.Edit)
            {
                Parent.SelectForEditing();
                return;
            }
            if (Page.Mode == PageSetMode.CopyTo)
                return;

            MessageWindowViewModel?.SingleTappedCommand?.Execute();
        }

        private bool CanTap()
        {
            return true;
        }

        /// <summary>
        /// A double tap acts only in Edit mode, and then runs the single tap command. CanDoubleTap
        /// is also the command's can-execute check, and it reads Page.Mode rather than the bound
        /// PageSetMode.
        /// </summary>
        private void OnDoubleTapped()
        {
            if (CanDoubleTap())
                MessageWindowViewModel?.SingleTappedCommand?.Execute();
        }

        private bool CanDoubleTap()
        {
            return Page.Mode == PageSetMode.Edit;
        }

        /// <summary>
        /// Disposes and clears each binding context. The null-conditional calls make a call before
        /// Initialize, or a second call, do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _userSettingsBindingContext?.Dispose();
                _userSettingsBindingContext = null;
                _pageSetBindingContext?.Dispose();
                _pageSetBindingContext = null;
                _pageBindingContext?.Dispose();
                _pageBindingContext = null;
                _elementBindingContext?.Dispose();
                _elementBindingContext = null;
                _gridBindingContext?.Dispose();
                _gridBindingContext = null;
            }
        }
    }
}
