/*
 * Execute runs one alignment command over DesignMode's selection and returns EndOp only when some
 * atom actually moved or resized, so an op that changed nothing leaves no undo point. The grid
 * types go through SnapToGrid for each atom on its own. The other types build one reference
 * rectangle in window coordinates, ask Align for each atom's new top left corner and hand it to
 * MoveTo. Both SnapToGrid and MoveTo turn the change into a shift of the atom's BoundingBox,
 * redraw the old and new areas, and mark the atom dirty.
 */
using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Lines the selected atoms that have a position up with the first selection: its left,
    /// right, top or bottom edge, its horizontal or vertical centre, or both centres. A single
    /// selection is lined up with its parent's client area instead. Grid and GridSize snap each
    /// atom's place (GridSize its size too) to the design grid in page units, as DesignMode snaps,
    /// so with grid snapping off they leave the atoms where they are.
    /// </summary>
    public class AlignmentOp : Op
    {
        /// <summary>
        /// Fixed at construction; it picks both the Name and the branch Execute takes.
        /// </summary>
        private readonly AlignmentType _alignmentType;

        public AlignmentOp(DesignMode designMode, AlignmentType alignmentType) : base(designMode)
        {
            _alignmentType = alignmentType;
        }

        public override string Name
        {
            get
            {
                // Every value not named above falls to the default, so GridSize reads as Size to
                // Grid.
                switch (_alignmentType)
                {
                    case AlignmentType.Left:
                        return "Align Left";
                    case AlignmentType.Right:
                        return "Align Right";
                    case AlignmentType.HCenter:
                        return "Align Horizontal Center";
                    case AlignmentType.Top:
                        return "Align Top";
                    case AlignmentType.Bottom:
                        return "Align Bottom";
                    case AlignmentType.VCenter:
                        return "Align Vertical Center";
                    case AlignmentType.Center:
                        return "Align Center";
                    case AlignmentType.Grid:
                        return "Align to Grid";
                    default:
                        return "Size to Grid";
                }
            }
        }

        public override OpResult Execute()
        {
            var selections = DesignMode.SelectionList;

            // An empty selection ends at once, with no undo point.
            if (selections.Count == 0)
            {
                return OpResult.Finished;
            }

            bool changed = false;

            // The grid types need no reference, and atoms without HasPosition are skipped.
            if (_alignmentType == AlignmentType.Grid || _alignmentType == AlignmentType.GridSize)
            {
                foreach (var selection in selections)
                {
                    if (selection.Atom.HasCapability(Capability.HasPosition) && SnapToGrid(selection.Atom))
                    {
                        changed = true;
                    }
                }

                return changed ? OpResult.EndOp : OpResult.Finished;
            }

            // The reference and the atoms are compared in window coordinates, so atoms of
            // different parents line up too.
            Rectangle reference;
            int first;

            // With one selection, the reference is the parent's client area moved into window
            // coordinates, and first is 0 so the atom itself is aligned: a parent at (100,50) with
            // ClientRect (4,20,200,100) gives a reference of (104,70,200,100).
            if (selections.Count == 1)
            {
                AtomOpen parent = selections[0].Atom.Parent;

                // A single atom with no parent has nothing to line up with.
                if (parent == null)
                {
                    return OpResult.Finished;
                }

                reference = parent.ClientRect;
                reference.Offset(parent.ScreenRect.Location);
                first = 0;
            }
            else
            {
                // With several selections, the first is the fixed reference and starting the loop
                // at 1 leaves it where it is.
                reference = selections[0].Atom.ScreenRect;
                first = 1;
            }

            for (int i = first; i < selections.Count; ++i)
            {
                Atom.Atom atom = selections[i].Atom;

                // HasPosition is checked first, so an atom without it is left alone and doesn't
                // count as a change.
                if (atom.HasCapability(Capability.HasPosition) && MoveTo(atom, Align(atom.ScreenRect, reference)))
                {
                    changed = true;
                }
            }

            return changed ? OpResult.EndOp : OpResult.Finished;
        }

        /// <summary>
        /// Only the axis the type names changes; the other coordinate keeps the atom's own value.
        /// Centring uses integer division: a reference with Left 100 and Width 200 and an atom 51
        /// wide give 100 + 149 / 2 = 174. The grid types never reach this method.
        /// </summary>
        private Point Align(Rectangle rect, Rectangle reference)
        {
            int x = rect.X;
            int y = rect.Y;

            switch (_alignmentType)
            {
                case AlignmentType.Left:
                    x = reference.Left;
                    break;

                case AlignmentType.Right:
                    x = reference.Right - rect.Width;
                    break;

                case AlignmentType.HCenter:
                    x = reference.Left + (reference.Width - rect.Width) / 2;
                    break;

                case AlignmentType.Top:
                    y = reference.Top;
                    break;

                case AlignmentType.Bottom:
                    y = reference.Bottom - rect.Height;
                    break;

                case AlignmentType.VCenter:
                    y = reference.Top + (reference.Height - rect.Height) / 2;
                    break;

                case AlignmentType.Center:
                    x = reference.Left + (reference.Width - rect.Width) / 2;
                    y = reference.Top + (reference.Height - rect.Height) / 2;
                    break;
            }

            return new Point(x, y);
        }

        /// <summary>
        /// Snaps the atom's rectangle relative to its page, where the grid lies. A size is only
        /// changed on a Sizable atom.
        /// </summary>
        private bool SnapToGrid(Atom.Atom atom)
        {
            Rectangle rect = atom.ScreenRect;
            Page page = atom.PageOf();

            // When the atom is its own page, its window rectangle is snapped as it stands.
            if (page != null && page != atom)
            {
                page.ScreenToClient(ref rect);
            }

            Rectangle snapped = rect;

            if (_alignmentType == AlignmentType.GridSize && atom.HasCapability(Capability.Sizable))
            {
                DesignMode.SnapAndSizeToGrid(ref snapped);
            }
            else
            {
                DesignMode.SnapToGrid(ref snapped);
            }

            // An unchanged rectangle means no redraw, no dirty mark and false, so Execute can end
            // as Finished.
            if (snapped == rect)
            {
                return false;
            }

            Rectangle bounds = atom.BoundingBox;
            // Invalidating before and after the change redraws both the old area and the new one.
            atom.Invalidate();
            // The snapped rectangle's shift is added to BoundingBox rather than copied into it,
            // because BoundingBox is kept in its own coordinates: a rect at (13,27) snapped to
            // (10,30) moves the bounds by (-3,+3).
            atom.BoundingBox = new Rectangle(bounds.X + snapped.X - rect.X, bounds.Y + snapped.Y - rect.Y, snapped.Width, snapped.Height);
            atom.Invalidate();
            DesignMode.MakeDirty(atom);
            return true;
        }

        private bool MoveTo(Atom.Atom atom, Point screenLocation)
        {
            Rectangle rect = atom.ScreenRect;

            // An atom that already stands at the target is not touched and doesn't count as a
            // change.
            if (rect.Location == screenLocation)
            {
                return false;
            }

            Rectangle bounds = atom.BoundingBox;
            // The bounds move by the window distance between the old and new corners: a ScreenRect
            // at (120,40) with a target of (100,40) shifts them by (-20,0).
            bounds.Offset(screenLocation.X - rect.X, screenLocation.Y - rect.Y);
            atom.Invalidate();
            atom.BoundingBox = bounds;
            atom.Invalidate();
            DesignMode.MakeDirty(atom);
            return true;
        }
    }
}
