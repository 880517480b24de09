namespace Snap.Core.Commands.MessageWindow
{
   /// <summary>
   /// Where a Move Cursor command moves the message window's caret.
   /// </summary>
   public enum MoveCursorOption
   {
      Backward,
      Forward,
      Up,
      Down,
      PrevWord,
      NextWord,
      PrevSentence,
      NextSentence,
      BeginningOfLine,
      EndOfLine,
      BeginningOfMessageWindow,
      EndOfMessageWindow,
      PageUp,
      PageDown
   }
}
