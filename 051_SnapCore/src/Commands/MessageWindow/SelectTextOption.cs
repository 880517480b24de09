namespace Snap.Core.Commands.MessageWindow
{
   /// <summary>
   /// What a Select Text command does to the message window's selection.
   /// </summary>
   public enum SelectTextOption
   {
      MoveBackward,
      MoveForward,
      MoveUp,
      MoveDown,
      MovePrevWord,
      MoveNextWord,
      MovePrevSentence,
      MoveNextSentence,
      ExtendBackward,
      ExtendForward,
      ExtendUp,
      ExtendDown,
      ExtendPrevWord,
      ExtendNextWord,
      ExtendPrevSentence,
      ExtendNextSentence,
      ExtendBeginningOfLine,
      ExtendEndOfLine,
      ExtendBeginningOfMessageWindow,
      ExtendEndOfMessageWindow,
      ExtendPageUp,
      ExtendPageDown,
      SelectAll,
      Cancel
   }
}
