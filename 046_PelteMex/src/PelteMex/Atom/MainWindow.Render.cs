namespace PelteMex.Atom
{
    public partial class MainWindow
    {
        private int _caretHideCount;

        /// <summary>
        /// The atom of the window (the window itself included) whose UniqueId is the id, searched
        /// parents first; null when none has it.
        /// </summary>
        public Atom FindUniqueId(string id)
        {
            return string.IsNullOrEmpty(id) ? null : FindUniqueId(this, id);
        }

        private static Atom FindUniqueId(Atom atom, string id)
        {
            if (atom.UniqueId == id)
                return atom;

            if (atom is AtomOpen open)
            {
                foreach (var child in open.Children)
                {
                    var found = FindUniqueId(child, id);
                    if (found != null)
                        return found;
                }
            }

            return null;
        }

        /// <summary>
        /// The message window the text caret stands in: the focus, when it is a message window
        /// that takes typed text and may take the keyboard now. The caret stands after its last
        /// character, as the window shows no other insertion point. Null while there is none.
        /// </summary>
        public MessageWindow CaretOwner =>
            Focus is MessageWindow messageWindow && messageWindow.EditMode != MessageWindowEditMode.None && messageWindow.AcceptsFocusNow()
                ? messageWindow
                : null;

        /// <summary>
        /// False while the caret is hidden. Hides nest: each HideCaret needs its ShowCaret before
        /// the caret shows again.
        /// </summary>
        public bool CaretVisible => _caretHideCount == 0;

        /// <summary>
        /// Hides the caret of the atom, or the caret wherever it is when atom is null. An atom that
        /// does not hold the caret changes nothing.
        /// </summary>
        public void HideCaret(Atom atom)
        {
            if (atom != null && atom != CaretOwner)
                return;

            _caretHideCount++;
            CaretOwner?.Invalidate();
        }

        /// <summary>
        /// Undoes one HideCaret of the atom, or of the caret wherever it is when atom is null.
        /// </summary>
        public void ShowCaret(Atom atom)
        {
            if (atom != null && atom != CaretOwner)
                return;

            if (_caretHideCount > 0)
                _caretHideCount--;
            CaretOwner?.Invalidate();
        }
    }
}
