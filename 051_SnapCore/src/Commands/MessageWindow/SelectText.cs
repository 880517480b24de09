/*
 * Turns a chosen SelectTextOption into one injected keystroke and a matching auto-populate symbol
 * for the message window. The SelectText command holds one ISelectTextAction. FactoryAction
 * rebuilds it whenever Option changes, and both Execute and GetAutoPopulateImage forward to it.
 * Each private action class pairs a fixed key and modifier set with an image picked from the
 * language model's text direction; the key never depends on direction, only the picture does.
 * Copying, equality and the label all work from Option alone, so Option is the one piece of state
 * that defines a configured command.
 */
namespace Snap.Core.Commands.MessageWindow
{
   using System.Diagnostics.CodeAnalysis;
   using Snap.Core.Common;
   using Snap.Core.EntityModel;
   using Snap.Core.Ioc;
   using Snap.Core.LanguageModel.Impl;
   using Snap.Core.Services;
   using Briteza.LanguageModel.Core;

    /// <summary>
    /// Moves, extends, selects or cancels the text selection in the message window by injecting keys.
    /// </summary>
    [Command(nameKey: "SelectTextCmdNameKey", 
        descriptionKey: "SelectTextCmdDescKey", 
        category: CommandCategoryType.MessageWindow,
        scope: CommandScope.System)]
    public class SelectText : KeyboardCommand
    {
        #region Constructors

        /// <summary>
        /// Option has not been set yet, so _option still holds its enum default and the first
        /// action is whatever FactoryAction maps that value to; a value with no case there leaves
        /// _action null until Option is assigned.
        /// </summary>
        public SelectText()
        {
            this._action = FactoryAction(this._option);
        }

        #endregion Constructors

        #region Fields & Properties

        /// <summary>
        /// Strategy object that supplies both the key to inject and the auto-populate image; only
        /// the constructor and the Option setter assign it, which keeps it in step with _option.
        /// </summary>
        private ISelectTextAction _action;
        /// <summary>
        /// Backing value for Option; writing it directly instead of through the setter would leave
        /// _action on the previous option's behaviour.
        /// </summary>
        private SelectTextOption _option;

        /// <summary>
        /// The single configurable parameter of this command; DeepCopyParameters, Equals and
        /// GetAutoPopulateLabel read nothing else.
        /// </summary>
        public SelectTextOption Option
        {
            get => this._option;

            set
            {
                // Assigning the current value again returns here, so no change notification is
                // raised and the existing action object is kept.
                if (this._option == value) return;
                this._option = value;
                // The notification is raised before the action is rebuilt, so code run by a
                // listener during this call still reaches the previous action through _action.
                this.OnPropertyChanged(nameof(this.Option));
                // Rebuilding here keeps Execute and GetAutoPopulateImage matched to the new
                // option; e.g. setting ExtendUp replaces the action with an ExtendUp instance that
                // injects Up with Shift.
                this._action = FactoryAction(this._option);
            }
        }

        #endregion Fields & Properties

        #region Public

        /// <summary>
        /// Copies Option into another SelectText through its setter, which also rebuilds the
        /// destination's action; a destination of any other handler type is left unchanged without
        /// error.
        /// </summary>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (dstCommandHandler is SelectText selectText)
            {
                selectText.Option = this.Option;
            }
        }

        public override IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // Delegates entirely to the current action, so the image follows Option and, for
            // directional options, the language model's text direction.
            return this._action.GetAutoPopulateImage(pageSet, languageModel);
        }

        /// <summary>
        /// The label comes only from Option through the value converter; pageSet and languageModel
        /// are not used, so an RTL language gets the same label even where the image is mirrored.
        /// </summary>
        public override string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            var conv = new SelectTextOptionValueConverter();
            // Passes null for both the converter parameter and the culture argument, leaving the
            // culture choice to ConvertUsingCultureInfo.
            return conv.ConvertUsingCultureInfo(this.Option, typeof(string), null, null);
        }

        /// <summary>
        /// Two handlers are equal only when the other is also a SelectText with the same Option;
        /// any other handler type, or null, compares false.
        /// </summary>
        public override bool Equals(CommandHandler other)
        {
            return other is SelectText text
                ? this.Option == text.Option
                : false;
        }

        /// <summary>
        /// Makes one KeyDown call carrying the current action's key and modifiers; e.g. with Option
        /// set to SelectAll that is A with Control.
        /// </summary>
        protected override void Execute(IKeyboardService keyboardService)
        {
            var key = this._action.GetInjectedKey();
            keyboardService.KeyDown(key);
        }

        #endregion Public
        
        /// <summary>
        /// Returns a new action instance on every call, so actions share no state; any value
        /// without a case below falls to default and yields null.
        /// </summary>
        private static ISelectTextAction FactoryAction(SelectTextOption option)
        {
            switch (option)
            {
                case SelectTextOption.MoveBackward:
                    return new MoveBackward();
                case SelectTextOption.MoveForward:
                    return new MoveForward();
                case SelectTextOption.MoveUp:
                    return new MoveUp();
                case SelectTextOption.MoveDown:
                    return new MoveDown();
                case SelectTextOption.MovePrevWord:
                    return new MovePrevWord();
                case SelectTextOption.MoveNextWord:
                    return new MoveNextWord();
                case SelectTextOption.MovePrevSentence:
                    return new MovePrevSentence();
                case SelectTextOption.MoveNextSentence:
                    return new MoveNextSentence();
                case SelectTextOption.ExtendBackward:
                    return new ExtendBackward();
                case SelectTextOption.ExtendForward:
                    return new ExtendForward();
                case SelectTextOption.ExtendUp:
                    return new ExtendUp();
                case SelectTextOption.ExtendDown:
                    return new ExtendDown();
                case SelectTextOption.ExtendPrevWord:
                    return new ExtendPrevWord();
                case SelectTextOption.ExtendNextWord:
                    return new ExtendNextWord();
                case SelectTextOption.ExtendPrevSentence:
                    return new ExtendPrevSentence(); 
                case SelectTextOption.ExtendNextSentence:
                    return new ExtendNextSentence();
                case SelectTextOption.ExtendBeginningOfLine:
                    return new ExtendBeginningOfLine();
                case SelectTextOption.ExtendEndOfLine:
                    return new ExtendEndOfLine();
                case SelectTextOption.ExtendBeginningOfMessageWindow:
                    return new ExtendBeginningOfMessageWindow();
                case SelectTextOption.ExtendEndOfMessageWindow:
                    return new ExtendEndOfMessageWindow();
                case SelectTextOption.ExtendPageUp:
                    return new ExtendPageUp();
                case SelectTextOption.ExtendPageDown:
                    return new ExtendPageDown();
                case SelectTextOption.SelectAll:
                    return new SelectAll();
                case SelectTextOption.Cancel:
                    return new Cancel();
                default:
                    return null;
            }
        }

        #region Private Classes

        /// <summary>
        /// Moves the selection one character back by injecting Left with Control and Menu; the key
        /// is the same for every language, only the image is mirrored.
        /// </summary>
        private class MoveBackward : ISelectTextAction
        {
            //Follow doc: Move the selection backward by one character, where 'backward' means to 
            //the left on left-to-right-reading languages, and to the right for RTL languages.
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                // An RTL culture gets the forward-character image, since backward there points
                // right; an LTR culture gets the backward image.
                var unicodeImageFile = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? "move_selection_forward_by_character_78411.emf" 
                    : "move_selection_backward_by_character_78412.emf";
                // The resource is looked up now, but its Data is read only when the delegate
                // passed below is invoked.
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                // This number must agree with the file picked above, and both flip on the same
                // IsRightToLeft test; e.g. an RTL culture gives 78411 together with the forward
                // file.
                var unicode = languageModel.CultureInfo.TextInfo.IsRightToLeft ? 78411 : 78412;
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.Left, Modifiers = KeyModifier.Control | KeyModifier.Menu };
            }
        }

        /// <summary>
        /// Mirror of MoveBackward: injects Right with Control and Menu and swaps the same two
        /// character images for RTL cultures.
        /// </summary>
        private class MoveForward : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                //Follow doc: Move the selection forward by one character, where 'forward' means to 
                //the right on left-to-right-reading languages, and to the left for RTL languages.
                var unicodeImageFile = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? "move_selection_backward_by_character_78412.emf" 
                    : "move_selection_forward_by_character_78411.emf";
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                var unicode = languageModel.CultureInfo.TextInfo.IsRightToLeft ? 78412 : 78411;
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.Right, Modifiers = KeyModifier.Control | KeyModifier.Menu };
            }
        }

        /// <summary>
        /// Vertical moves need no direction check, so one image and one number serve every culture.
        /// </summary>
        private class MoveUp : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage("move_selection_up_78407.emf");
                return SymbolLibrary.FactoryLibrarySymbolImage(78407, ()=> image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                // Uses the same Control and Menu pair as the character moves, with Up as the key.
                return new InjectedKey { Key = KeyCode.Up, Modifiers = KeyModifier.Control | KeyModifier.Menu };
            }
        }

        /// <summary>
        /// Counterpart of MoveUp with Down as the key and its own image.
        /// </summary>
        private class MoveDown : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage("move_selection_down_78408.emf");
                return SymbolLibrary.FactoryLibrarySymbolImage(78408, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.Down, Modifiers = KeyModifier.Control | KeyModifier.Menu };
            }
        }

        /// <summary>
        /// Word moves add Shift to the Control and Menu pair, so the injected Left differs from
        /// MoveBackward only by that modifier.
        /// </summary>
        private class MovePrevWord : ISelectTextAction
        {
            //Follow doc: Move the selection back to the beginning of the previous word, where it's ok
            //to run  on words over 1 line (i.e. to run from the top to the bottom of the MW) 
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                // RTL cultures get a dedicated rtl image here rather than the other direction's
                // file, unlike the character moves, which swap two shared files.
                var unicodeImageFile = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? "one_word_left_rtl_190085.emf" 
                    : "one_word_left_43703.emf";
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                var unicode = languageModel.CultureInfo.TextInfo.IsRightToLeft ? 190085 : 43703;
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.Left, Modifiers = KeyModifier.Shift | KeyModifier.Control | KeyModifier.Menu };
            }
        }

        /// <summary>
        /// Same pattern as MovePrevWord with Right as the key and the next-word images.
        /// </summary>
        private class MoveNextWord : ISelectTextAction
        {
            //Follow doc: Move the selection ahead to the start of the next word, where it's ok
            //to run  on words over 1 line (i.e. to run from the top to the bottom of the MW) 
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var unicodeImageFile = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? "one_word_right_rtl_190086.emf" 
                    : "one_word_right_43704.emf";
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                var unicode = languageModel.CultureInfo.TextInfo.IsRightToLeft ? 190086 : 43704;
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.Right, Modifiers = KeyModifier.Shift | KeyModifier.Control | KeyModifier.Menu };
            }
        }

        /// <summary>
        /// Sentence moves inject F4 for previous or F5 for next, with Shift, Control and Menu; the
        /// image has a dedicated RTL variant.
        /// </summary>
        private class MovePrevSentence : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var unicodeImageFile = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? "move_selection_backward_by_sentence_rtl_190089.emf" 
                    : "move_selection_backward_by_sentence_78402.emf";
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                var unicode = languageModel.CultureInfo.TextInfo.IsRightToLeft ? 190089 : 78402;
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.F4, Modifiers = KeyModifier.Shift | KeyModifier.Control | KeyModifier.Menu };
            }
        }

        /// <summary>
        /// Counterpart of MovePrevSentence using F5 and the forward sentence images.
        /// </summary>
        private class MoveNextSentence : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var unicodeImageFile = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? "move_selection_forward_by_sentence_rtl_190087.emf" 
                    : "move_selection_forward_by_sentence_78401.emf";
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                var unicode = languageModel.CultureInfo.TextInfo.IsRightToLeft ? 190087 : 78401;
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.F5, Modifiers = KeyModifier.Shift | KeyModifier.Control | KeyModifier.Menu };
            }
        }

        /// <summary>
        /// Extending by a character uses Shift alone with the arrow key, in contrast to the Control
        /// and Menu combinations of the Move actions.
        /// </summary>
        private class ExtendBackward : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                // As with the character moves, RTL swaps to the other shared image: select_right
                // with 78388 instead of select_left with 78387.
                var unicodeImageFile = languageModel.CultureInfo.TextInfo.IsRightToLeft ? "select_right_78388.emf" : "select_left_78387.emf";
                var unicode = languageModel.CultureInfo.TextInfo.IsRightToLeft ? 78388 : 78387;
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.Left, Modifiers = KeyModifier.Shift };
            }
        }

        /// <summary>
        /// Mirror of ExtendBackward with Right as the key and the two images swapped the other way.
        /// </summary>
        private class ExtendForward : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var unicodeImageFile = languageModel.CultureInfo.TextInfo.IsRightToLeft ? "select_left_78387.emf" : "select_right_78388.emf";
                var unicode = languageModel.CultureInfo.TextInfo.IsRightToLeft ? 78387 : 78388;
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.Right, Modifiers = KeyModifier.Shift };
            }
        }

        /// <summary>
        /// Vertical extension ignores text direction and injects Up with Shift.
        /// </summary>
        private class ExtendUp : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage("select_up_78389.emf");
                return SymbolLibrary.FactoryLibrarySymbolImage(78389, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.Up, Modifiers = KeyModifier.Shift };
            }
        }

        /// <summary>
        /// Counterpart of ExtendUp with Down as the key.
        /// </summary>
        private class ExtendDown : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage("select_down_78386.emf");
                return SymbolLibrary.FactoryLibrarySymbolImage(78386, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.Down, Modifiers = KeyModifier.Shift };
            }
        }

        /// <summary>
        /// Word extension injects Left with Shift and Control, without the Menu modifier that the
        /// Move actions use.
        /// </summary>
        private class ExtendPrevWord : ISelectTextAction
        {
            //Follow doc: Extend the selection up to the start of the previous word, where it's ok
            //to run on words over 1 line (i.e. to run from the top to the bottom of the MW) 
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                //Follows doc to deal with the odd exception
                var isLtr = !languageModel.CultureInfo.TextInfo.IsRightToLeft;
                // LTR cultures return here with an image taken from the page set through
                // GetImage(0, 56912), so the resource service is not consulted; only RTL cultures
                // reach the lookup below.
                if (isLtr) return pageSet.GetImage(0, 56912);

                var unicodeImageFile = "extend_selection_backward_by_word_rtl_190090.emf";
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                // A constant is enough because this line is only reached for RTL cultures.
                const int unicode = 190090;
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.Left, Modifiers = KeyModifier.Shift | KeyModifier.Control };
            }
        }

        /// <summary>
        /// Counterpart of ExtendPrevWord: injects Right with Shift and Control.
        /// </summary>
        private class ExtendNextWord : ISelectTextAction
        {
            //Follow doc: Extend the selection ahead to the start of the next word, where it's ok
            //to run  on words over 1 line (i.e. to run from the top to the bottom of the MW) 
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                //Follows doc to deal with the odd exception
                var isLtr = !languageModel.CultureInfo.TextInfo.IsRightToLeft;
                // Same split as ExtendPrevWord, with 56911 as the page-set argument for LTR
                // cultures.
                if (isLtr) return pageSet.GetImage(0, 56911);

                var unicodeImageFile = "extend_selection_forward_by_word_rtl_190088.emf";
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                const int unicode = 190088;
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }

            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.Right, Modifiers = KeyModifier.Shift | KeyModifier.Control };
            }
        }

        /// <summary>
        /// Sentence extension reuses F4 and F5 from the sentence moves, but with only Shift and
        /// Control.
        /// </summary>
        private class ExtendPrevSentence : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var unicodeImageFile = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? "extend_selection_backward_by_sentence_rtl_190092.emf" 
                    : "extend_selection_backward_by_sentence_78392.emf";
                var unicode = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? 190092 
                    : 78392;
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.F4, Modifiers = KeyModifier.Shift | KeyModifier.Control };
            }
        }

        /// <summary>
        /// Counterpart of ExtendPrevSentence with F5 and the forward sentence images.
        /// </summary>
        private class ExtendNextSentence : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var imageFile = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? "extend_selection_forward_by_sentence_rtl_190091.emf" 
                    : "extend_selection_forward_by_sentence_78391.emf";
                var unicode = languageModel.CultureInfo.TextInfo.IsRightToLeft ? 190091 : 78391;
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(imageFile);
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.F5, Modifiers = KeyModifier.Shift | KeyModifier.Control };
            }
        }

        /// <summary>
        /// Injects Home with Shift; for RTL the image is a dedicated rtl file, not the end-of-line
        /// one.
        /// </summary>
        private class ExtendBeginningOfLine : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var unicodeImageFile = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? "extend_selection_to_beginning_of_line_rtl_190074.emf" 
                    : "extend_selection_to_beginning_of_line_78395.emf";
                var unicode = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? 190074 
                    : 78395;

                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.Home, Modifiers = KeyModifier.Shift };
            }
        }

        /// <summary>
        /// Counterpart of ExtendBeginningOfLine with End and its own rtl image.
        /// </summary>
        private class ExtendEndOfLine : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var unicodeImageFile = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? "extend_selection_to_end_of_line_rtl_190075.emf" 
                    : "extend_selection_to_end_of_line_78396.emf";
                var unicode = languageModel.CultureInfo.TextInfo.IsRightToLeft ? 190075 : 78396;
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.End, Modifiers = KeyModifier.Shift };
            }
        }

        /// <summary>
        /// Injects Home with Shift and Control; for RTL the image and number are swapped with the
        /// end-of-message-window pair, as the character extensions do, instead of a dedicated rtl
        /// file.
        /// </summary>
        private class ExtendBeginningOfMessageWindow : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var unicodeImageFile = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? "extend_selection_to_end_of_message_window_78394.emf" 
                    : "extend_selection_to_beginning_of_message_window_78393.emf";
                var unicode = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? 78394 
                    : 78393;
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.Home, Modifiers = KeyModifier.Shift | KeyModifier.Control };
            }
        }

        /// <summary>
        /// Counterpart with End; its RTL case takes the beginning-of-message-window image and
        /// 78393.
        /// </summary>
        private class ExtendEndOfMessageWindow : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var unicodeImageFile = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? "extend_selection_to_beginning_of_message_window_78393.emf" 
                    : "extend_selection_to_end_of_message_window_78394.emf";
                var unicode = languageModel.CultureInfo.TextInfo.IsRightToLeft 
                    ? 78393 
                    : 78394;
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(unicodeImageFile);
                return SymbolLibrary.FactoryLibrarySymbolImage(unicode, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.End, Modifiers = KeyModifier.Shift | KeyModifier.Control };
            }
        }

        /// <summary>
        /// Page extensions ignore text direction and inject PageUp with Shift.
        /// </summary>
        private class ExtendPageUp : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage("extend_selection_up_a_page_78397.emf");
                return SymbolLibrary.FactoryLibrarySymbolImage(78397, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.PageUp, Modifiers = KeyModifier.Shift };
            }
        }


        /// <summary>
        /// Counterpart of ExtendPageUp with PageDown.
        /// </summary>
        private class ExtendPageDown : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage("extend_selection_down_a_page_78398.emf");
                return SymbolLibrary.FactoryLibrarySymbolImage(78398, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.PageDown, Modifiers = KeyModifier.Shift };
            }
        }

        /// <summary>
        /// Injects A with Control; the image is the same for every culture.
        /// </summary>
        private class SelectAll : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage("select_all_78385.emf");
                return SymbolLibrary.FactoryLibrarySymbolImage(78385, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.A, Modifiers = KeyModifier.Control };
            }
        }

        /// <summary>
        /// Only the key is set to Escape, so Modifiers keeps whatever default InjectedKey gives it.
        /// </summary>
        private class Cancel : ISelectTextAction
        {
            public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
            {
                var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage("cancel_selection_78390.emf");
                return SymbolLibrary.FactoryLibrarySymbolImage(78390, () => image.Data);
            }
            public InjectedKey GetInjectedKey()
            {
                return new InjectedKey { Key = KeyCode.Escape };
            }
        }

        /// <summary>
        /// Contract that every action class fills: an auto-populate image and the key to inject;
        /// within this class only FactoryAction creates the implementations.
        /// </summary>
        private interface ISelectTextAction
        {
            IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel);
            InjectedKey GetInjectedKey();
        }
        
        #endregion Private Classes
    }
}
