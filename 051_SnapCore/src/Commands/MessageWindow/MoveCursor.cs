/*
 * Moves the message-window cursor by sending one key press through the keyboard service, with the
 * key chosen by the selected MoveCursorOption. MoveCursor keeps the option and a matching private
 * IMoveCursorAction, built by FactoryAction whenever the option changes. Execute, inherited
 * through KeyboardCommand, asks that action for its key and sends it. Button auto-population takes
 * its image from the same action, mostly flipped for right-to-left languages, and its label from
 * localizing the option through MoveCursorOptionValueConverter.
 */
namespace Snap.Core.Commands.MessageWindow
{
  using System.Globalization;
  using Snap.Core.Common;
  using Snap.Core.EntityModel;
  using Snap.Core.Ioc;
  using Snap.Core.LanguageModel.Impl;
  using Snap.Core.Locale;
  using Snap.Core.Services;
  using Briteza.LanguageModel.Core;

  /// <summary>
  /// Converts MoveCursorOption values to localized text.
  /// </summary>
  internal class MoveCursorOptionValueConverter:
    LocalizableEnumValueConverter<MoveCursorOption>
  {

    #region Constructors

    /// <summary>
    /// ctor
    /// </summary>
    public MoveCursorOptionValueConverter()
    {

    }

    #endregion

  }

  /// <summary>
  /// Cursor-movement command whose behaviour comes entirely from Option. Each option value maps to
  /// one nested action class, which supplies both the injected key and the button image, so the key
  /// press and the picture stay consistent.
  /// </summary>
  [CommandAttribute("MoveCursorCmdNameKey", "MoveCursorCmdDescKey", CommandCategoryType.MessageWindow, false, CommandScope.System)]
  public class MoveCursor :
    KeyboardCommand
  {

    /// <summary>
    /// Strategy object for the current _option. It is replaced every time the option actually
    /// changes and is read by Execute and GetAutoPopulateImage.
    /// </summary>
    private IMoveCursorAction _action;
    /// <summary>
    /// Backing field for Option. It starts at the enum's default value until the property is set.
    /// </summary>
    private MoveCursorOption _option;

    #region Constructors

    /// <summary>
    /// Builds the action for the default option right away, so _action already matches _option
    /// before Option is ever assigned.
    /// </summary>
    public MoveCursor()
    {
      _action = FactoryAction(_option);
    }

    #endregion

    #region Schema Properties

    /// <summary>
    /// İmleç nereye gidecek ?
    /// </summary>
    public MoveCursorOption Option
    {
      get { return _option; }
      set
      {
        // Setting the same value again is a no-op, so it neither raises PropertyChanged nor
        // allocates a new action object.
        if (_option == value)
          return;

        // The field is stored first so that change listeners reading Option see the new value.
        _option = value;
        OnPropertyChanged(nameof(Option));
        // Rebuilding here keeps the key sent by Execute and the image from GetAutoPopulateImage in
        // step with the new option.
        _action = FactoryAction(_option);
      }
    }

    #endregion

    #region Event Trigger

    public override void DeepCopyParameters(CommandHandler dstCommandHandler)
    {
      // A destination that is not a MoveCursor, or is null, is left untouched because the cast
      // yields null.
      MoveCursor moveCursor = dstCommandHandler as MoveCursor;
      if (moveCursor != null)
      {
        // Copying through the property rather than the field makes the destination rebuild its own
        // action and raise its own change notification.
        moveCursor.Option = Option;
      }
    }

    /// <summary>
    /// IButtonAutoPopulator impl.
    /// </summary>
    /// <returns></returns>
    public override IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
    {
      // The image depends on the action, so changing Option also changes the auto-populated image,
      // and for some options on the language's text direction.
      return _action.GetAutoPopulateImage(pageSet, languageModel);
    }

    /// <summary>
    /// IButtonAutoPopulator impl.
    /// </summary>
    /// <returns></returns>
    public override string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
    {
      // The label does not depend on the action: it is the localized text of Option itself. A new
      // converter is created on each call.
      MoveCursorOptionValueConverter converter = new MoveCursorOptionValueConverter();
      return converter.ConvertUsingCultureInfo(Option, typeof(string), null, null);
    }

    public override bool Equals(CommandHandler other)
    {
      // Unlike the base KeyboardCommand, which only treats the same instance as equal, two
      // MoveCursor commands with the same Option compare equal. Any other handler type, including
      // null, is unequal.
      MoveCursor moveCursor = other as MoveCursor;
      if (moveCursor == null) return false;
      // Only Option is compared, because _action is derived from it and holds no state of its own.
      return Option == moveCursor.Option;
    }

    #endregion

    protected override void Execute(IKeyboardService keyboardService)
    {
      // Only a KeyDown is sent; the key code and any Control modifier come from the current
      // action.
      InjectedKey injectedKey = _action.GetInjectedKey();
      keyboardService.KeyDown(injectedKey);
    }

    /// <summary>
    /// Option'a göre ilgililini üretip return ederiz.
    /// </summary>
    /// <param name="option"></param>
    /// <returns></returns>
    private static IMoveCursorAction FactoryAction(MoveCursorOption option)
    {
      // Maps each of the fourteen listed options to a fresh action instance. A value not listed
      // falls through to the default branch.
      switch (option)
      {
        case MoveCursorOption.Backward:
          return new MoveBackward();
        case MoveCursorOption.Forward:
          return new MoveForward();
        case MoveCursorOption.Up:
          return new MoveUp();
        case MoveCursorOption.Down:
          return new MoveDown();
        case MoveCursorOption.PrevWord:
          return new MovePrevWord();
        case MoveCursorOption.NextWord:
          return new MoveNextWord();
        case MoveCursorOption.PrevSentence:
          return new MovePrevSentence();
        case MoveCursorOption.NextSentence:
          return new MoveNextSentence();
        case MoveCursorOption.BeginningOfLine:
          return new MoveBeginningOfLine();
        case MoveCursorOption.EndOfLine:
          return new MoveEndOfLine();
        case MoveCursorOption.BeginningOfMessageWindow:
          return new MoveBeginningOfMessageWindow();
        case MoveCursorOption.EndOfMessageWindow:
          return new MoveEndOfMessageWindow();
        case MoveCursorOption.PageUp:
          return new MovePageUp();
        case MoveCursorOption.PageDown:
          return new MovePageDown();
        default:
          return null;
      }
    }

    /// <summary>
    /// Per-option strategy that pairs the key to inject with the image for an auto-populated
    /// button. Implementations hold no state.
    /// </summary>
    private interface IMoveCursorAction
    {

      /// <summary>
      /// Image shown on an auto-populated button for this action.
      /// </summary>
      IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel);

      /// <summary>
      /// Returns the key and optional modifier that Execute passes to the keyboard service.
      /// </summary>
      InjectedKey GetInjectedKey();

    }

    /// <summary>
    /// Geri git
    /// </summary>
    private class MoveBackward: IMoveCursorAction
    {

      /// <summary>
      /// Komutun ikonanın gösterildiği temel yer.
      /// </summary>
      public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
      {
        // For right-to-left languages the two image ids are swapped relative to MoveForward, so
        // the backward button shows the picture MoveForward uses in left-to-right text. The key
        // stays Left in both directions.
        return languageModel.CultureInfo.TextInfo.IsRightToLeft == false
          ? pageSet.GetImage(0, 18822)
          : pageSet.GetImage(0, 18823);
      }

      /// <summary>
      /// Bir adım geri gitmek için gönderilen tuş.
      /// </summary>
      public InjectedKey GetInjectedKey()
      {
        // No modifier is set, so this is a plain Left arrow.
        return new InjectedKey { Key = KeyCode.Left };
      }

    }

    /// <summary>
    /// İleri git
    /// </summary>
    private class MoveForward: IMoveCursorAction
    {

      /// <summary>
      /// Komutun ikonanın gösterildiği temel yer.
      /// </summary>
      public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
      {
        // Mirror of MoveBackward: in a right-to-left language this button gets the image that
        // MoveBackward shows in left-to-right text.
        return languageModel.CultureInfo.TextInfo.IsRightToLeft == false
          ? pageSet.GetImage(0, 18823)
          : pageSet.GetImage(0, 18822);
      }

      /// <summary>
      /// Bir adım ileri gitmek için gönderilen tuş.
      /// </summary>
      public InjectedKey GetInjectedKey()
      {
        return new InjectedKey { Key = KeyCode.Right };
      }

    }

    /// <summary>
    /// Yukarıya git
    /// </summary>
    private class MoveUp: IMoveCursorAction
    {

      public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
      {
        // Vertical movement does not depend on text direction, so languageModel is not consulted.
        return pageSet.GetImage(0, 18820);
      }

      public InjectedKey GetInjectedKey()
      {
        return new InjectedKey { Key = KeyCode.Up };
      }

    }

    /// <summary>
    /// Aşağıaya git
    /// </summary>
    private class MoveDown: IMoveCursorAction
    {

      public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
      {
        // Uses a fixed image, like MoveUp, with no text-direction check.
        return pageSet.GetImage(0, 18821);
      }

      public InjectedKey GetInjectedKey()
      {
        return new InjectedKey { Key = KeyCode.Down };
      }

    }

    /// <summary>
    /// Önceki kelimeye git
    /// </summary>
    private class MovePrevWord: IMoveCursorAction
    {

      public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
      {
        // The file name and the numeric argument below are chosen by the same right-to-left test,
        // written with opposite polarity; both must be edited together or the symbol and its data
        // will disagree.
        string symbolLibraryFileName = languageModel.CultureInfo.TextInfo.IsRightToLeft
          ? "one_word_left_rtl_190083.emf"
          : "one_word_left_43887.emf";
        int symbolLibraryNumericArg = languageModel.CultureInfo.TextInfo.IsRightToLeft == false
          ? 43887
          : 190083;

        // The image is resolved from the resource service on every call, through the IoC provider
        // rather than from pageSet.
        IBritezaImage image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(symbolLibraryFileName);
        // The lambda captures the resolved image, so image.Data is read only when SymbolLibrary
        // invokes it, not at this point.
        return SymbolLibrary.FactoryLibrarySymbolImage(symbolLibraryNumericArg, () => image.Data);
      }

      public InjectedKey GetInjectedKey()
      {
        // Control combined with Left moves by one word; the key is Left regardless of text
        // direction, and only the picture changes.
        return new InjectedKey { Key = KeyCode.Left, Modifiers = KeyModifier.Control };
      }

    }

    /// <summary>
    /// Sonraki kelimeye git
    /// </summary>
    private class MoveNextWord: IMoveCursorAction
    {

      public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
      {
        // Same pattern as MovePrevWord, using the right-hand word images; file name and number
        // must stay paired.
        string symbolLibraryFileName = languageModel.CultureInfo.TextInfo.IsRightToLeft
          ? "one_word_right_rtl_190084.emf"
          : "one_word_right_43888.emf";
        int symbolLibraryNumericArg = languageModel.CultureInfo.TextInfo.IsRightToLeft == false
          ? 43888
          : 190084;

        IBritezaImage image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(symbolLibraryFileName);
        return SymbolLibrary.FactoryLibrarySymbolImage(symbolLibraryNumericArg, () => image.Data);
      }

      public InjectedKey GetInjectedKey()
      {
        // Control combined with Right.
        return new InjectedKey { Key = KeyCode.Right, Modifiers = KeyModifier.Control };
      }

    }

    /// <summary>
    /// Önceki cümleye git
    /// </summary>
    private class MovePrevSentence: IMoveCursorAction
    {

      public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
      {
        // Same paired file name and number selection as the word moves, here for sentence-level
        // movement.
        string symbolLibraryFileName = languageModel.CultureInfo.TextInfo.IsRightToLeft
          ? "move_backward_by_sentence_rtl_190077.emf"
          : "move_backward_by_sentence_78400.emf";
        int symbolLibraryNumericArg = languageModel.CultureInfo.TextInfo.IsRightToLeft == false
          ? 78400
          : 190077;

        IBritezaImage image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(symbolLibraryFileName);
        return SymbolLibrary.FactoryLibrarySymbolImage(symbolLibraryNumericArg, () => image.Data);
      }

      public InjectedKey GetInjectedKey()
      {
        // The sentence moves inject Control with a function key rather than an arrow key; the
        // receiver of the key decides what it does.
        return new InjectedKey { Key = KeyCode.F4, Modifiers = KeyModifier.Control };
      }

    }

    /// <summary>
    /// Sonraki cümleye git
    /// </summary>
    private class MoveNextSentence: IMoveCursorAction
    {

      public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
      {
        string symbolLibraryFileName = languageModel.CultureInfo.TextInfo.IsRightToLeft
          ? "move_forward_by_sentence_rtl_190078.emf"
          : "move_forward_by_sentence_78399.emf";
        int symbolLibraryNumericArg = languageModel.CultureInfo.TextInfo.IsRightToLeft == false
          ? 78399
          : 190078;

        IBritezaImage image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(symbolLibraryFileName);
        return SymbolLibrary.FactoryLibrarySymbolImage(symbolLibraryNumericArg, () => image.Data);
      }

      public InjectedKey GetInjectedKey()
      {
        // Counterpart of MovePrevSentence, using F5 instead of F4.
        return new InjectedKey { Key = KeyCode.F5, Modifiers = KeyModifier.Control };
      }

    }

    /// <summary>
    /// Mevcut satırın başına git
    /// </summary>
    private class MoveBeginningOfLine: IMoveCursorAction
    {

      public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
      {
        string symbolLibraryFileName = languageModel.CultureInfo.TextInfo.IsRightToLeft
          ? "move_to_beginning_of_line_rtl_190079.emf"
          : "move_to_beginning_of_line_78405.emf";
        int symbolLibraryNumericArg = languageModel.CultureInfo.TextInfo.IsRightToLeft == false
          ? 78405
          : 190079;

        IBritezaImage image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(symbolLibraryFileName);
        return SymbolLibrary.FactoryLibrarySymbolImage(symbolLibraryNumericArg, () => image.Data);
      }

      public InjectedKey GetInjectedKey()
      {
        // A plain Home key; Control is added only for the whole-window move.
        return new InjectedKey { Key = KeyCode.Home };
      }

    }

    /// <summary>
    /// Mevcut satırın sonuna git
    /// </summary>
    private class MoveEndOfLine: IMoveCursorAction
    {

      public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
      {
        string symbolLibraryFileName = languageModel.CultureInfo.TextInfo.IsRightToLeft
          ? "move_to_end_of_line_rtl_190080.emf"
          : "move_to_end_of_line_78406.emf";
        int symbolLibraryNumericArg = languageModel.CultureInfo.TextInfo.IsRightToLeft == false
          ? 78406
          : 190080;

        IBritezaImage image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(symbolLibraryFileName);
        return SymbolLibrary.FactoryLibrarySymbolImage(symbolLibraryNumericArg, () => image.Data);
      }

      public InjectedKey GetInjectedKey()
      {
        // A plain End key, paired with MoveBeginningOfLine's plain Home.
        return new InjectedKey { Key = KeyCode.End };
      }

    }

    /// <summary>
    /// MessageWindow'un en başına git
    /// </summary>
    private class MoveBeginningOfMessageWindow: IMoveCursorAction
    {

      public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
      {
        // There are no separate right-to-left files for the whole-window moves. In a right-to-left
        // language this class uses the end-of-window image, and MoveEndOfMessageWindow uses the
        // beginning-of-window one.
        string symbolLibraryFileName = languageModel.CultureInfo.TextInfo.IsRightToLeft
          ? "move_to_end_of_message_window_78404.emf"
          : "move_to_beginning_of_message_window_78403.emf";
        int symbolLibraryNumericArg = languageModel.CultureInfo.TextInfo.IsRightToLeft == false
          ? 78403
          : 78404;

        IBritezaImage image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(symbolLibraryFileName);
        return SymbolLibrary.FactoryLibrarySymbolImage(symbolLibraryNumericArg, () => image.Data);
      }

      public InjectedKey GetInjectedKey()
      {
        // Control combined with Home, distinguishing this from the plain Home of
        // MoveBeginningOfLine.
        return new InjectedKey { Key = KeyCode.Home, Modifiers = KeyModifier.Control };
      }

    }

    /// <summary>
    /// MessageWindow'un en sonuna git
    /// </summary>
    private class MoveEndOfMessageWindow: IMoveCursorAction
    {

      public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
      {
        // Mirror of MoveBeginningOfMessageWindow, with the two window images swapped for
        // right-to-left languages.
        string symbolLibraryFileName = languageModel.CultureInfo.TextInfo.IsRightToLeft
          ? "move_to_beginning_of_message_window_78403.emf"
          : "move_to_end_of_message_window_78404.emf";
        int symbolLibraryNumericArg = languageModel.CultureInfo.TextInfo.IsRightToLeft == false
          ? 78404
          : 78403;

        IBritezaImage image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(symbolLibraryFileName);
        return SymbolLibrary.FactoryLibrarySymbolImage(symbolLibraryNumericArg, () => image.Data);
      }

      public InjectedKey GetInjectedKey()
      {
        return new InjectedKey { Key = KeyCode.End, Modifiers = KeyModifier.Control };
      }

    }

    /// <summary>
    /// Sayfayı yukarıya doğru scroll et
    /// </summary>
    private class MovePageUp: IMoveCursorAction
    {

      public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
      {
        // Page scrolling uses one image for every language, so neither parameter is used.
        string symbolLibraryFileName = "scroll_up_43864.emf";
        int symbolLibraryNumericArg = 43864;

        IBritezaImage image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(symbolLibraryFileName);
        return SymbolLibrary.FactoryLibrarySymbolImage(symbolLibraryNumericArg, () => image.Data);
      }

      public InjectedKey GetInjectedKey()
      {
        return new InjectedKey { Key = KeyCode.PageUp };
      }

    }

    /// <summary>
    /// Sayfayı aşağıya doğru scroll et
    /// </summary>
    private class MovePageDown: IMoveCursorAction
    {

      public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
      {
        // Like MovePageUp, a fixed image with no text-direction check.
        string symbolLibraryFileName = "scroll_down_43863.emf";
        int symbolLibraryNumericArg = 43863;

        IBritezaImage image = CoreIoc.Provider.Resolve<IResourceService>().GetImage(symbolLibraryFileName);
        return SymbolLibrary.FactoryLibrarySymbolImage(symbolLibraryNumericArg, () => image.Data);
      }

      public InjectedKey GetInjectedKey()
      {
        return new InjectedKey { Key = KeyCode.PageDown };
      }

    }

  }

}
