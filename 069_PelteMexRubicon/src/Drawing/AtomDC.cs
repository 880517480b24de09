using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Drawing
{
    /// <summary>
    /// The device context of a main window: text is measured through the platform's service.
    /// Each render cycle the atoms draw themselves into it, and it keeps their render data in
    /// drawing order (parents before their children) for the platform's renderer.
    /// </summary>
    public class AtomDC : IAtomDC
    {
        /// <summary>
        /// The area that stands for the whole window when it is invalidated.
        /// </summary>
        public static readonly Rectangle InvalidateAll = new Rectangle(int.MinValue / 2, int.MinValue / 2, int.MaxValue, int.MaxValue);

        /// <summary>
        /// Ids for atoms without a UniqueId (a window made in code, say), kept for the atom's life
        /// so the renderers can tell its render data from the others'.
        /// </summary>
        private static readonly ConditionalWeakTable<Atom.Atom, string> _generatedIds = new ConditionalWeakTable<Atom.Atom, string>();

        private List<AtomRenderData> _renderUpdates = new List<AtomRenderData>();
        private readonly HashSet<Atom.Atom> _drawnAtoms = new HashSet<Atom.Atom>();
        private Rectangle _drawArea;
        private AtomMatrix _clientMatrix = new AtomMatrix();
        private Rectangle _clientRect;

        public AtomDC(ITextMeasurementService textMeasurementService)
        {
            TextMeasurementService = textMeasurementService;
        }

        public ITextMeasurementService TextMeasurementService { get; }

        /// <summary>
        /// The size of the surface drawn on, in window units.
        /// </summary>
        public Size Size { get; private set; }

        /// <summary>
        /// The design aids of the current render cycle; null when it draws none.
        /// </summary>
        public PageLayout PageLayout { get; private set; }

        /// <summary>
        /// The area drawing is clipped to, in window coordinates; null clips nothing.
        /// </summary>
        public RectangleF? ClipRect { get; set; }

        public void Resize(Size size)
        {
            Size = size;
        }

        /// <summary>
        /// Starts a render cycle that draws the atoms lying in invalidRect (window coordinates); a
        /// rect of negative size stands for the whole surface. With a page layout that shows the
        /// grid, the current page carries the grid lines. The client space is reset to the window.
        /// The render data of the last cycle stays with whoever took it.
        /// </summary>
        public void StartNewRenderCycle(Rectangle invalidRect, PageLayout pageLayout = null)
        {
            _renderUpdates = new List<AtomRenderData>();
            _drawnAtoms.Clear();
            _drawArea = invalidRect.Width < 0 || invalidRect.Height < 0 ? new Rectangle(Point.Empty, Size) : invalidRect;
            PageLayout = pageLayout;
            SetClientSpace(new AtomMatrix(), new Rectangle(Point.Empty, Size));
        }

        /// <summary>
        /// The space that atoms drawn next lie in when their parent is not drawn in this cycle:
        /// the parent's screen matrix and its local rect. Such an atom's render data gives its rect
        /// in window coordinates and its scale on screen, and keeps the parent's id; an atom
        /// outside the rect is left out.
        /// </summary>
        public void SetClientSpace(AtomMatrix matrix, Rectangle clientRect)
        {
            _clientMatrix = matrix ?? new AtomMatrix();
            _clientRect = clientRect;
        }

        /// <summary>
        /// The render data of the atoms drawn since the cycle started, parents before children.
        /// </summary>
        public List<AtomRenderData> GetRenderUpdates()
        {
            return _renderUpdates;
        }

        public bool DrawAtom(Atom.Atom atom)
        {
            if (!_drawArea.IntersectsWith(MapRect(atom.ScreenMatrix, atom.LocalRect)))
                return false;

            bool inClientSpace = atom.Parent == null || !_drawnAtoms.Contains(atom.Parent);
            if (inClientSpace && !_clientRect.IntersectsWith(atom.BoundingBox))
                return false;

            var renderData = AtomRenderDataBuilder.Build(atom, this);
            renderData.AtomId = GetAtomId(atom);
            renderData.ParentAtomId = atom.Parent == null ? null : GetAtomId(atom.Parent);
            renderData.AtomType = atom.GetType().Name;
            renderData.ClientRect = atom.ClientRect;
            renderData.ClipContent = ThemeClipContent.Foreground;
            renderData.Enabled = true;
            renderData.ZOrder = atom.Parent?.Children.IndexOf(atom) ?? 0;

            var scale = atom is Page page ? page.Scale : new PointF(1, 1);
            if (inClientSpace)
            {
                PointF location = atom.BoundingBox.Location;
                _clientMatrix.TransformPoint(ref location);
                renderData.Rect = new AtomRect((int)Math.Round(location.X), (int)Math.Round(location.Y), atom.BoundingBox.Width, atom.BoundingBox.Height);
                renderData.Scale = new AtomPointF(scale.X * _clientMatrix.Elements[0], scale.Y * _clientMatrix.Elements[3]);
            }
            else
            {
                renderData.Rect = new AtomRect(atom.BoundingBox);
                renderData.Scale = new AtomPointF(scale.X, scale.Y);
            }

            _renderUpdates.Add(renderData);
            _drawnAtoms.Add(atom);
            return true;
        }

        /// <summary>
        /// The id the atom's render data carries: its UniqueId, or one of its own when it has none.
        /// </summary>
        public static string GetAtomId(Atom.Atom atom)
        {
            if (!string.IsNullOrEmpty(atom.UniqueId))
                return atom.UniqueId;

            return _generatedIds.GetValue(atom, _ => Guid.NewGuid().ToString());
        }

        /// <summary>
        /// The bounds of the rect once mapped through the matrix.
        /// </summary>
        internal static Rectangle MapRect(AtomMatrix matrix, Rectangle rect)
        {
            var corners = new[]
            {
                new PointF(rect.Left, rect.Top), new PointF(rect.Right, rect.Top),
                new PointF(rect.Left, rect.Bottom), new PointF(rect.Right, rect.Bottom)
            };
            float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
            for (int i = 0; i < corners.Length; i++)
            {
                matrix.TransformPoint(ref corners[i]);
                left = Math.Min(left, corners[i].X);
                top = Math.Min(top, corners[i].Y);
                right = Math.Max(right, corners[i].X);
                bottom = Math.Max(bottom, corners[i].Y);
            }

            return Rectangle.FromLTRB((int)Math.Floor(left), (int)Math.Floor(top), (int)Math.Ceiling(right), (int)Math.Ceiling(bottom));
        }

        public SizeF MeasureText(string text, FontDescr font)
        {
            var measurement = TextMeasurementService.MeasureText(new TextMeasureRequest(text, ToAtomFont(font)));
            return new SizeF(measurement.Width, measurement.Height);
        }

        public int SplitAt(string text, FontDescr font, float maxWidth)
        {
            return TextMeasurementService.SplitAt(new TextSplitRequest(text, ToAtomFont(font), maxWidth));
        }

        public int SplitAtExact(string text, FontDescr font, float maxWidth)
        {
            return TextMeasurementService.SplitAtExact(new TextSplitRequest(text, ToAtomFont(font), maxWidth));
        }

        /// <summary>
        /// The font as the renderer takes it. No font gives an empty one (no family, size 0),
        /// left to the renderer.
        /// </summary>
        internal static AtomFont ToAtomFont(FontDescr font)
        {
            return font == null
                ? new AtomFont()
                : new AtomFont { Family = font.Name, Size = font.PtSize, Style = font.Style };
        }
    }
}
