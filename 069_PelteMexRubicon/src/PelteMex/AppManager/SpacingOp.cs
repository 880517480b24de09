/*
 * Lays out the selected atoms along one axis by walking a running float position from the first
 * atom's end edge. At each step it adds the new gap, rounds to get the atom's new start, shifts
 * that atom's bounding box by the difference, and then adds the atom's unchanged length. Gaps are
 * measured between the rectangles as they stood before any move. Only starts change, never sizes.
 * The op ends with EndOp only if some atom moved, and with Finished otherwise.
 */
using System;
using System.Drawing;
using System.Linq;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Changes the gaps between the selected atoms that have a position, taken in order along the
    /// axis (left edges for horizontal, top edges for vertical). The first atom stays; each next
    /// one is moved so its gap to the one before is even (the first and last atoms' outer edges
    /// kept), one grid size wider or narrower (never below none), or closed.
    /// </summary>
    public class SpacingOp : Op
    {
        private readonly SpacingType _spacingType;

        public SpacingOp(DesignMode designMode, SpacingType spacingType) : base(designMode)
        {
            _spacingType = spacingType;
        }

        public override string Name
        {
            get
            {
                switch (_spacingType)
                {
                    case SpacingType.HorzSame:
                        return "Make Horizontal Spacing Even";
                    case SpacingType.HorzInc:
                        return "Increase Horizontal Spacing";
                    case SpacingType.HorzDec:
                        return "Decrease Horizontal Spacing";
                    case SpacingType.HorzRemove:
                        return "Remove Horizontal Spacing";
                    case SpacingType.VertSame:
                        return "Make Vertical Spacing Even";
                    case SpacingType.VertInc:
                        return "Increase Vertical Spacing";
                    case SpacingType.VertDec:
                        return "Decrease Vertical Spacing";
                    default:
                        return "Remove Vertical Spacing";
                }
            }
        }

        /// <summary>
        /// Only the four Horz values count as horizontal; the Vert values and the default Name case
        /// work on the vertical axis.
        /// </summary>
        private bool Horizontal =>
            _spacingType == SpacingType.HorzSame || _spacingType == SpacingType.HorzInc ||
            _spacingType == SpacingType.HorzDec || _spacingType == SpacingType.HorzRemove;

        public override OpResult Execute()
        {
            bool horizontal = Horizontal;
            var atoms = DesignMode.SelectionList
                .Select(selection => selection.Atom)
                .Where(atom => atom.HasCapability(Capability.HasPosition))
                .OrderBy(atom => horizontal ? atom.ScreenRect.Left : atom.ScreenRect.Top)
                .ToList();

            // One atom or none has no gap to change.
            if (atoms.Count < 2)
            {
                return OpResult.Finished;
            }

            // Positions are taken in window coordinates, so atoms of different parents space too.
            var rects = atoms.Select(atom => atom.ScreenRect).ToList();
            // Raised to 1 so a grid size of zero or less still makes Increase and Decrease move
            // atoms.
            int step = Math.Max(DesignMode.DesignMngr.GridSize, 1);

            // The even gap fits the atoms between the first one's start and the last one's end.
            float evenGap = 0;
            // For example, widths of 10 at lefts 0, 30 and 100 give a span of 110 and sizes of 30,
            // so the even gap is (110 - 30) / 2 = 40.
            if (_spacingType == SpacingType.HorzSame || _spacingType == SpacingType.VertSame)
            {
                int span = End(rects[rects.Count - 1], horizontal) - Start(rects[0], horizontal);
                int sizes = rects.Sum(rect => horizontal ? rect.Width : rect.Height);
                evenGap = (span - sizes) / (float)(rects.Count - 1);
            }

            bool changed = false;
            // Kept as a float and rounded only per atom, so fractional even gaps do not add up to
            // drift. In the example above, the atom at 30 moves to 50, and the last atom lands
            // back at 100.
            float position = End(rects[0], horizontal);

            for (int i = 1; i < atoms.Count; ++i)
            {
                int gap = Start(rects[i], horizontal) - End(rects[i - 1], horizontal);
                float newGap;

                switch (_spacingType)
                {
                    case SpacingType.HorzSame:
                    case SpacingType.VertSame:
                        newGap = evenGap;
                        break;

                    case SpacingType.HorzInc:
                    case SpacingType.VertInc:
                        newGap = gap + step;
                        break;

                    case SpacingType.HorzDec:
                    case SpacingType.VertDec:
                        // A negative gap (overlapping atoms) is left as it is; a positive gap
                        // shrinks by one step but not below zero, so a gap of 3 with a step of 5
                        // becomes 0.
                        newGap = gap > 0 ? Math.Max(gap - step, 0) : gap;
                        break;

                    default:
                        newGap = 0;
                        break;
                }

                position += newGap;
                int start = (int)Math.Round(position);
                int delta = start - Start(rects[i], horizontal);

                if (delta != 0)
                {
                    // The window-coordinate shift is applied to the bounding box, which is
                    // invalidated both before and after the move, as RepositionOp.Place does.
                    Rectangle bounds = atoms[i].BoundingBox;
                    bounds.Offset(horizontal ? delta : 0, horizontal ? 0 : delta);
                    atoms[i].Invalidate();
                    atoms[i].BoundingBox = bounds;
                    atoms[i].Invalidate();
                    DesignMode.MakeDirty(atoms[i]);
                    changed = true;
                }

                // This advances by the length the atom had before the move, since only its place
                // changes.
                position += horizontal ? rects[i].Width : rects[i].Height;
            }

            return changed ? OpResult.EndOp : OpResult.Finished;
        }

        private static int Start(Rectangle rect, bool horizontal)
        {
            return horizontal ? rect.Left : rect.Top;
        }

        private static int End(Rectangle rect, bool horizontal)
        {
            return horizontal ? rect.Right : rect.Bottom;
        }
    }
}
