using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// The spray tools' op: a drag lays out copies of the first selected atom, outlined while
    /// dragging and made on release. Rectangular fills rows and columns from the atom towards the
    /// cursor; Circular sets them round a circle whose centre is where the drag began and whose
    /// radius is the drag's length, the atom itself moving to the top place. Neighbours stand
    /// Spacing page units apart (the spacing is shown nowhere; a fixed gap is the plainest form).
    /// </summary>
    public class UiArrayOp : UiOp
    {
        public enum Type
        {
            Rectangular,
            Circular
        }

        /// <summary>
        /// The gap between neighbouring atoms, in page units.
        /// </summary>
        private const int Spacing = 10;

        private readonly Type _type;
        private Atom.Atom _source;
        private Point _downPage;
        private List<Rectangle> _places = new List<Rectangle>();

        public UiArrayOp(DesignMode designMode, Type type) : base(designMode)
        {
            _type = type;
        }

        public override string Name => _type == Type.Rectangular ? "Rectangular Array" : "Circular Array";

        public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
        {
            if ((e.Button & MouseButtons.Left) == 0 || DesignMode.SelectionList.Count == 0)
                return OpResult.Continue;

            var atom = DesignMode.SelectionList[0].Atom;
            if (atom is Page || atom.Parent == null || atom.Locked || atom.HasCapability(Capability.NotCopyable))
                return OpResult.Continue;

            _source = atom;
            _downPage = e.Location;
            _places.Clear();
            return OpResult.Continue;
        }

        public override OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp)
        {
            if (_source == null)
                return OpResult.Continue;

            _places = _type == Type.Rectangular ? RectangularPlaces(e.Location) : CircularPlaces(e.Location);
            ShowOutlines(_places.Select(place => DesignMode.PageToScreen(ToPage(place))).ToArray());
            return OpResult.Continue;
        }

        public override OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp)
        {
            if (_source == null)
                return OpResult.Continue;

            ClearOutlines();
            var source = _source;
            _source = null;
            if (_places.Count < 2)
                return OpResult.Finished;

            // The atom takes the first place; copies of it take the others.
            var parent = source.Parent;
            source.Invalidate();
            source.BoundingBox = _places[0];
            source.Invalidate();
            DesignMode.MakeDirty(source);

            foreach (var place in _places.Skip(1))
            {
                var clone = (Atom.Atom)source.Clone();
                parent.InsertAtPos(clone, new AtomInsertPos(place.X, place.Y, parent.Children.Count), null);
                clone.ValidateName();
                DesignMode.SelectionAdd(clone, true, false, true);
            }

            DesignMode.SelectionChangeNotify();
            return OpResult.EndOp;
        }

        public override void Cancel(OpCancelReason reason)
        {
            if (_source != null)
                ClearOutlines();
            _source = null;
            _places.Clear();
        }

        /// <summary>
        /// The source's rectangle in page coordinates.
        /// </summary>
        private Rectangle SourcePageRect => new Rectangle(DesignMode.ScreenToPage(_source.ScreenRect.Location), _source.BoundingBox.Size);

        /// <summary>
        /// A place (in the source's parent) in page coordinates.
        /// </summary>
        private Rectangle ToPage(Rectangle place)
        {
            var pageRect = SourcePageRect;
            place.Offset(pageRect.X - _source.BoundingBox.X, pageRect.Y - _source.BoundingBox.Y);
            return place;
        }

        /// <summary>
        /// The cells of the rows and columns from the source to the point, the source's own first.
        /// </summary>
        private List<Rectangle> RectangularPlaces(Point pagePoint)
        {
            var pageRect = SourcePageRect;
            var bounds = _source.BoundingBox;
            int pitchX = bounds.Width + Spacing;
            int pitchY = bounds.Height + Spacing;

            int dirX = pagePoint.X >= pageRect.Left ? 1 : -1;
            int dirY = pagePoint.Y >= pageRect.Top ? 1 : -1;
            int spanX = dirX > 0 ? pagePoint.X - pageRect.Left : pageRect.Right - pagePoint.X;
            int spanY = dirY > 0 ? pagePoint.Y - pageRect.Top : pageRect.Bottom - pagePoint.Y;
            int columns = Math.Max(1, (spanX + Spacing) / pitchX);
            int rows = Math.Max(1, (spanY + Spacing) / pitchY);

            var places = new List<Rectangle>();
            for (int row = 0; row < rows; ++row)
            {
                for (int column = 0; column < columns; ++column)
                {
                    var place = bounds;
                    place.Offset(dirX * column * pitchX, dirY * row * pitchY);
                    places.Add(place);
                }
            }

            return places;
        }

        /// <summary>
        /// As many places as fit round the circle about the press through the point, from the top
        /// clockwise.
        /// </summary>
        private List<Rectangle> CircularPlaces(Point pagePoint)
        {
            var bounds = _source.BoundingBox;
            var pageRect = SourcePageRect;
            double radius = Math.Sqrt(Math.Pow(pagePoint.X - _downPage.X, 2) + Math.Pow(pagePoint.Y - _downPage.Y, 2));
            int count = (int)(2 * Math.PI * radius / (Math.Max(bounds.Width, bounds.Height) + Spacing));

            var places = new List<Rectangle>();
            for (int i = 0; i < count; ++i)
            {
                double angle = -Math.PI / 2 + 2 * Math.PI * i / count;
                int centreX = (int)Math.Round(_downPage.X + radius * Math.Cos(angle));
                int centreY = (int)Math.Round(_downPage.Y + radius * Math.Sin(angle));
                var place = new Rectangle(centreX - bounds.Width / 2, centreY - bounds.Height / 2, bounds.Width, bounds.Height);
                place.Offset(bounds.X - pageRect.X, bounds.Y - pageRect.Y);
                places.Add(place);
            }

            return places;
        }
    }
}
