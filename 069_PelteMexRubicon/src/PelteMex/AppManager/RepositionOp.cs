using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Moves, sizes or reorders the selected atoms. The z-order types move the atoms that are not
    /// NotCopyable among their siblings; the others work on the atoms that have a position, in
    /// window coordinates, and change sizes only of Sizable atoms. The parent meant is the first
    /// selection's. Gridify lays the atoms out in the rows and columns they roughly stand in (an
    /// atom starting above the middle of a row's first atom joins that row), each the size of the
    /// first selection, spread evenly over the area they cover; GridifyInParent keeps those gaps
    /// and sizes the atoms to fill the parent's client area.
    /// </summary>
    public class RepositionOp : Op
    {
        private static readonly Random _random = new Random();

        private readonly RepositionType _repositionType;

        public RepositionOp(DesignMode designMode, RepositionType repositionType) : base(designMode)
        {
            _repositionType = repositionType;
        }

        public override string Name
        {
            get
            {
                switch (_repositionType)
                {
                    case RepositionType.BringToFront:
                        return "Bring to Front";
                    case RepositionType.BringForward:
                        return "Bring Forward";
                    case RepositionType.SendToBack:
                        return "Send to Back";
                    case RepositionType.SendBackward:
                        return "Send Backward";
                    case RepositionType.Width:
                        return "Size Width";
                    case RepositionType.Height:
                        return "Size Height";
                    case RepositionType.Size:
                        return "Size";
                    case RepositionType.FillInParent:
                        return "Fill in Parent";
                    case RepositionType.Gridify:
                        return "Gridify";
                    case RepositionType.GridifyInParent:
                        return "Gridify in Parent";
                    case RepositionType.HCenter:
                        return "Center Horizontally";
                    case RepositionType.VCenter:
                        return "Center Vertically";
                    case RepositionType.Center:
                        return "Center";
                    case RepositionType.SwapPositions:
                        return "Swap";
                    case RepositionType.AlphabetizePositions:
                        return "Alphabetize";
                    default:
                        return "Shuffle";
                }
            }
        }

        /// <summary>
        /// Alphabetizing takes Buttons that have a position. With checkCount the selection must
        /// also hold more than one; the selection menu counts itself and passes false.
        /// </summary>
        public static bool CanAlphabetize(DesignSelectionList selectionList, bool checkCount)
        {
            if (checkCount && selectionList.Count < 2)
            {
                return false;
            }

            return selectionList.All(selection => selection.Atom is Button && selection.Atom.HasCapability(Capability.HasPosition));
        }

        /// <summary>
        /// Swapping takes atoms that have a position; with checkCount there must be exactly two.
        /// </summary>
        public static bool CanSwap(DesignSelectionList selectionList, bool checkCount)
        {
            if (checkCount && selectionList.Count != 2)
            {
                return false;
            }

            return selectionList.All(selection => selection.Atom.HasCapability(Capability.HasPosition));
        }

        /// <summary>
        /// Shuffling takes atoms that have a position; with checkCount more than one.
        /// </summary>
        public static bool CanShuffle(DesignSelectionList selectionList, bool checkCount)
        {
            if (checkCount && selectionList.Count < 2)
            {
                return false;
            }

            return selectionList.All(selection => selection.Atom.HasCapability(Capability.HasPosition));
        }

        public override OpResult Execute()
        {
            bool changed;

            switch (_repositionType)
            {
                case RepositionType.BringToFront:
                case RepositionType.BringForward:
                case RepositionType.SendToBack:
                case RepositionType.SendBackward:
                    changed = Reorder();
                    break;

                case RepositionType.Width:
                case RepositionType.Height:
                case RepositionType.Size:
                    changed = SizeAtoms();
                    break;

                case RepositionType.FillInParent:
                    changed = FillInParent();
                    break;

                case RepositionType.Gridify:
                case RepositionType.GridifyInParent:
                    changed = Gridify();
                    break;

                case RepositionType.HCenter:
                case RepositionType.VCenter:
                case RepositionType.Center:
                    changed = CenterInParent();
                    break;

                case RepositionType.SwapPositions:
                    changed = CanSwap(DesignMode.SelectionList, true) && SwapPositions();
                    break;

                case RepositionType.AlphabetizePositions:
                    changed = CanAlphabetize(DesignMode.SelectionList, true) && AlphabetizePositions();
                    break;

                default:
                    changed = CanShuffle(DesignMode.SelectionList, true) && ShufflePositions();
                    break;
            }

            return changed ? OpResult.EndOp : OpResult.Finished;
        }

        #region z-order

        /// <summary>
        /// The last child is on top. Selected siblings keep their order among themselves; one step
        /// moves an atom past one sibling that is not selected.
        /// </summary>
        private bool Reorder()
        {
            bool changed = false;
            var groups = DesignMode.SelectionList
                .Select(selection => selection.Atom)
                .Where(atom => atom.Parent != null && !atom.HasCapability(Capability.NotCopyable))
                .GroupBy(atom => atom.Parent);

            foreach (var group in groups)
            {
                List<Atom.Atom> children = group.Key.Children;
                var selected = new HashSet<Atom.Atom>(group);
                var before = children.ToList();
                var moved = children.Where(selected.Contains).ToList();

                switch (_repositionType)
                {
                    case RepositionType.BringToFront:
                        children.RemoveAll(selected.Contains);
                        children.AddRange(moved);
                        break;

                    case RepositionType.SendToBack:
                        children.RemoveAll(selected.Contains);
                        children.InsertRange(0, moved);
                        break;

                    case RepositionType.BringForward:
                        for (int i = children.Count - 2; i >= 0; --i)
                        {
                            if (selected.Contains(children[i]) && !selected.Contains(children[i + 1]))
                            {
                                (children[i], children[i + 1]) = (children[i + 1], children[i]);
                            }
                        }
                        break;

                    default:
                        for (int i = 1; i < children.Count; ++i)
                        {
                            if (selected.Contains(children[i]) && !selected.Contains(children[i - 1]))
                            {
                                (children[i], children[i - 1]) = (children[i - 1], children[i]);
                            }
                        }
                        break;
                }

                if (!children.SequenceEqual(before))
                {
                    group.Key.Invalidate();
                    DesignMode.MakeDirty(group.Key);
                    changed = true;
                }
            }

            return changed;
        }

        #endregion

        #region sizes and places

        /// <summary>
        /// One atom takes its parent's full client width, height or both; several take the first
        /// selection's width, height or size and keep their places.
        /// </summary>
        private bool SizeAtoms()
        {
            var atoms = PositionedAtoms();

            if (atoms.Count == 0)
            {
                return false;
            }

            bool width = _repositionType != RepositionType.Height;
            bool height = _repositionType != RepositionType.Width;
            bool changed = false;

            if (DesignMode.SelectionList.Count == 1)
            {
                Atom.Atom atom = atoms[0];

                if (atom.Parent == null)
                {
                    return false;
                }

                Rectangle client = ParentClientRect(atom);
                Rectangle rect = atom.ScreenRect;

                if (width)
                {
                    rect.X = client.X;
                    rect.Width = client.Width;
                }

                if (height)
                {
                    rect.Y = client.Y;
                    rect.Height = client.Height;
                }

                return Place(atom, rect);
            }

            Rectangle reference = DesignMode.SelectionList[0].Atom.ScreenRect;

            foreach (var atom in atoms)
            {
                Rectangle rect = atom.ScreenRect;

                if (width)
                {
                    rect.Width = reference.Width;
                }

                if (height)
                {
                    rect.Height = reference.Height;
                }

                if (Place(atom, rect))
                {
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Stretches the area the atoms cover over the parent's client area: every atom's place,
        /// and size, grows or shrinks in proportion.
        /// </summary>
        private bool FillInParent()
        {
            var atoms = PositionedAtoms();
            AtomOpen parent = DesignMode.SelectionList.Count > 0 ? DesignMode.SelectionList[0].Atom.Parent : null;

            if (atoms.Count == 0 || parent == null)
            {
                return false;
            }

            Rectangle area = Union(atoms);
            Rectangle client = ParentClientRect(DesignMode.SelectionList[0].Atom);

            if (area.Width <= 0 || area.Height <= 0)
            {
                return false;
            }

            float scaleX = client.Width / (float)area.Width;
            float scaleY = client.Height / (float)area.Height;
            bool changed = false;

            foreach (var atom in atoms)
            {
                Rectangle rect = atom.ScreenRect;
                int left = client.X + (int)Math.Round((rect.Left - area.X) * scaleX);
                int top = client.Y + (int)Math.Round((rect.Top - area.Y) * scaleY);
                int right = client.X + (int)Math.Round((rect.Right - area.X) * scaleX);
                int bottom = client.Y + (int)Math.Round((rect.Bottom - area.Y) * scaleY);

                if (Place(atom, Rectangle.FromLTRB(left, top, right, bottom)))
                {
                    changed = true;
                }
            }

            return changed;
        }

        private bool Gridify()
        {
            var atoms = PositionedAtoms();

            if (atoms.Count < 2)
            {
                return false;
            }

            // Rows in reading order: top edges first, then left edges.
            var rows = new List<List<Atom.Atom>>();

            foreach (var atom in atoms.OrderBy(a => a.ScreenRect.Top).ThenBy(a => a.ScreenRect.Left))
            {
                List<Atom.Atom> row = rows.Count > 0 ? rows[rows.Count - 1] : null;

                if (row == null || atom.ScreenRect.Top >= row[0].ScreenRect.Top + row[0].ScreenRect.Height / 2)
                {
                    row = new List<Atom.Atom>();
                    rows.Add(row);
                }

                row.Add(atom);
            }

            foreach (var row in rows)
            {
                row.Sort((a, b) => a.ScreenRect.Left - b.ScreenRect.Left);
            }

            int columns = rows.Max(row => row.Count);
            Rectangle area = Union(atoms);
            Size size = DesignMode.SelectionList[0].Atom.Size;

            // Cells of the first selection's size, the first and last ones at the edges of the
            // area covered.
            float cellWidth = size.Width;
            float cellHeight = size.Height;
            float pitchX = columns > 1 ? (area.Width - cellWidth) / (columns - 1) : 0;
            float pitchY = rows.Count > 1 ? (area.Height - cellHeight) / (rows.Count - 1) : 0;

            if (_repositionType == RepositionType.GridifyInParent)
            {
                if (DesignMode.SelectionList[0].Atom.Parent == null)
                {
                    return false;
                }

                // The same gaps, with the cells grown or shrunk to fill the parent.
                float gapX = Math.Max(0, pitchX - cellWidth);
                float gapY = Math.Max(0, pitchY - cellHeight);
                area = ParentClientRect(DesignMode.SelectionList[0].Atom);
                pitchX = (area.Width + gapX) / columns;
                pitchY = (area.Height + gapY) / rows.Count;
                cellWidth = pitchX - gapX;
                cellHeight = pitchY - gapY;
            }

            bool changed = false;

            for (int r = 0; r < rows.Count; ++r)
            {
                for (int c = 0; c < rows[r].Count; ++c)
                {
                    int left = area.X + (int)Math.Round(c * pitchX);
                    int top = area.Y + (int)Math.Round(r * pitchY);
                    int right = area.X + (int)Math.Round(c * pitchX + cellWidth);
                    int bottom = area.Y + (int)Math.Round(r * pitchY + cellHeight);

                    if (Place(rows[r][c], Rectangle.FromLTRB(left, top, right, bottom)))
                    {
                        changed = true;
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Moves the area the atoms cover, all by the same distance, to the middle of the parent's
        /// client area.
        /// </summary>
        private bool CenterInParent()
        {
            var atoms = PositionedAtoms();

            if (atoms.Count == 0 || DesignMode.SelectionList[0].Atom.Parent == null)
            {
                return false;
            }

            Rectangle area = Union(atoms);
            Rectangle client = ParentClientRect(DesignMode.SelectionList[0].Atom);
            int dx = 0;
            int dy = 0;

            if (_repositionType != RepositionType.VCenter)
            {
                dx = client.X + (client.Width - area.Width) / 2 - area.X;
            }

            if (_repositionType != RepositionType.HCenter)
            {
                dy = client.Y + (client.Height - area.Height) / 2 - area.Y;
            }

            bool changed = false;

            foreach (var atom in atoms)
            {
                Rectangle rect = atom.ScreenRect;
                rect.Offset(dx, dy);

                if (Place(atom, rect))
                {
                    changed = true;
                }
            }

            return changed;
        }

        #endregion

        #region exchanging places

        private bool SwapPositions()
        {
            var atoms = PositionedAtoms();
            var places = atoms.Select(atom => atom.ScreenRect.Location).Reverse().ToList();
            return MoveToPlaces(atoms, places);
        }

        /// <summary>
        /// The atoms take the places they stand in, in the alphabetical order of their text: the
        /// first text the place first in reading order (top edges first, then left edges).
        /// </summary>
        private bool AlphabetizePositions()
        {
            var atoms = PositionedAtoms();
            var places = atoms
                .Select(atom => atom.ScreenRect.Location)
                .OrderBy(place => place.Y)
                .ThenBy(place => place.X)
                .ToList();
            var sorted = atoms
                .OrderBy(atom => ((Button)atom).Text ?? string.Empty, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            return MoveToPlaces(sorted, places);
        }

        /// <summary>
        /// Each atom takes another one's place, in a random cycle, so that every atom moves.
        /// </summary>
        private bool ShufflePositions()
        {
            var atoms = PositionedAtoms();
            var places = atoms.Select(atom => atom.ScreenRect.Location).ToList();

            for (int i = places.Count - 1; i > 0; --i)
            {
                int j = _random.Next(i);
                (places[i], places[j]) = (places[j], places[i]);
            }

            return MoveToPlaces(atoms, places);
        }

        private bool MoveToPlaces(List<Atom.Atom> atoms, List<Point> places)
        {
            bool changed = false;

            for (int i = 0; i < atoms.Count; ++i)
            {
                if (Place(atoms[i], new Rectangle(places[i], atoms[i].Size)))
                {
                    changed = true;
                }
            }

            return changed;
        }

        #endregion

        #region helpers

        private List<Atom.Atom> PositionedAtoms()
        {
            return DesignMode.SelectionList
                .Select(selection => selection.Atom)
                .Where(atom => atom.HasCapability(Capability.HasPosition))
                .ToList();
        }

        /// <summary>
        /// The client area of the atom's parent in window coordinates.
        /// </summary>
        private static Rectangle ParentClientRect(Atom.Atom atom)
        {
            Rectangle client = atom.Parent.ClientRect;
            client.Offset(atom.Parent.ScreenRect.Location);
            return client;
        }

        private static Rectangle Union(List<Atom.Atom> atoms)
        {
            Rectangle union = atoms[0].ScreenRect;

            foreach (var atom in atoms)
            {
                union = Rectangle.Union(union, atom.ScreenRect);
            }

            return union;
        }

        /// <summary>
        /// Gives the atom the rectangle (window coordinates) through its bounding box; a size is
        /// only taken by a Sizable atom.
        /// </summary>
        private bool Place(Atom.Atom atom, Rectangle screenRect)
        {
            Rectangle rect = atom.ScreenRect;
            Size size = atom.HasCapability(Capability.Sizable) ? screenRect.Size : rect.Size;

            if (screenRect.Location == rect.Location && size == rect.Size)
            {
                return false;
            }

            Rectangle bounds = atom.BoundingBox;
            atom.Invalidate();
            atom.BoundingBox = new Rectangle(bounds.X + screenRect.X - rect.X, bounds.Y + screenRect.Y - rect.Y, size.Width, size.Height);
            atom.Invalidate();
            DesignMode.MakeDirty(atom);
            return true;
        }

        #endregion
    }
}
