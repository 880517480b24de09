using System.Drawing;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Edits the text of one atom where it stands. A Button (a FreeformButton too) is its own
    /// editor: typed characters go into its Text and Backspace takes the last one away; started
    /// from the keyboard (at point (-1, -1)) the first key replaces the old text. A MessageWindow
    /// is its own editor as well and takes the keys itself. Return or a click off the atom ends
    /// the edit and keeps it; a dynamic edit (the quick selector's) hands that click on to a new
    /// quick selection. Escape cancels it and puts the old text back. An atom without text this op
    /// can reach (a Label has none in this build) aborts the op at once.
    /// </summary>
    public class UiEditInPlaceOp : UiOp
    {
        private static readonly Point KeyboardStart = new Point(-1, -1);

        private readonly bool _dynamic;
        private readonly string _originalText;
        private bool _replaceText;

        public UiEditInPlaceOp(DesignMode designMode, Atom.Atom atom, Point point, bool dynamic) : base(designMode)
        {
            Atom = atom;
            _dynamic = dynamic;

            if (atom is Button button)
            {
                _originalText = button.Text;
                _replaceText = point == KeyboardStart;
                Editor = atom;
            }
            else if (atom is MessageWindow)
            {
                Editor = atom;
            }

            AbortImmediately = Editor == null;
        }

        public override string Name => "Edit Text";

        /// <summary>
        /// The atom whose text is edited.
        /// </summary>
        public Atom.Atom Atom { get; }

        /// <summary>
        /// The atom that takes the typed text while the edit is open; null once it has ended.
        /// </summary>
        public Atom.Atom Editor { get; private set; }

        /// <summary>
        /// Set once the text changed, so that ending the edit records an undo point.
        /// </summary>
        public bool DidEdit { get; set; }

        /// <summary>
        /// Set when the atom has no text to edit; the op is then not started.
        /// </summary>
        public bool AbortImmediately { get; }

        /// <summary>
        /// Ends the edit and keeps the text.
        /// </summary>
        public void EndEdit()
        {
            if (Editor == null)
                return;

            Editor = null;
            if (DidEdit)
                DesignMode.MakeDirty(Atom);
            Atom.Invalidate();
        }

        /// <summary>
        /// Ends the edit and puts the old text back.
        /// </summary>
        public override void Cancel(OpCancelReason reason)
        {
            if (Editor == null)
                return;

            Editor = null;
            if (DidEdit && Atom is Button button)
            {
                button.Text = _originalText;
                button.Invalidate();
            }
        }

        public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
        {
            if (Editor == null)
                return OpResult.Finished;

            if (Atom.ContainsScreenPoint(DesignMode.PageToScreen(e.Location)) || !CanEnd())
                return OpResult.Continue;

            EndEdit();

            if (_dynamic)
            {
                var selectionOp = new UiSelectionOp(DesignMode, true);
                IOp ignored = null;
                selectionOp.OnMouseDown(e, ref ignored);
                newOp = selectionOp;
            }

            return OpResult.EndOp;
        }

        public override OpResult OnKeyDown(KeyEventArgs e, ref IOp newOp)
        {
            if (Editor == null)
                return OpResult.Finished;

            if (e.KeyCode == Keys.Escape)
            {
                if (!CanEnd())
                    return OpResult.Continue;

                Cancel(OpCancelReason.EscapePressed);
                return OpResult.Finished;
            }

            if (e.KeyCode == Keys.Return && !e.Shift)
            {
                if (!CanEnd())
                    return OpResult.Continue;

                EndEdit();
                return OpResult.EndOp;
            }

            if (Editor is MessageWindow)
                Editor.OnKeyDown(e);

            return OpResult.Continue;
        }

        public override OpResult OnKeyPress(KeyPressEventArgs e, ref IOp newOp)
        {
            if (Editor == null)
                return OpResult.Finished;

            if (!(Editor is Button button))
            {
                Editor.OnKeyPress(e);
                DidEdit = true;
                return OpResult.Continue;
            }

            var text = _replaceText ? string.Empty : button.Text ?? string.Empty;
            if (e.KeyChar == '\b')
            {
                if (text.Length > 0)
                    text = text.Substring(0, text.Length - 1);
            }
            else if (!char.IsControl(e.KeyChar))
            {
                text += e.KeyChar;
            }
            else
            {
                return OpResult.Continue;
            }

            _replaceText = false;
            button.Text = text;
            button.Invalidate();
            DidEdit = true;
            return OpResult.Continue;
        }

        public override OpResult OnKeyUp(KeyEventArgs e, ref IOp newOp)
        {
            if (Editor is MessageWindow)
                Editor.OnKeyUp(e);

            return OpResult.Continue;
        }

        /// <summary>
        /// A MessageWindow editor may hold an edit that cannot end yet.
        /// </summary>
        private bool CanEnd()
        {
            return !(Editor is MessageWindow window) || window.CanEndEditInPlace;
        }
    }
}
