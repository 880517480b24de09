using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.MainWindowRenderer;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    /// <summary>
    /// Makes the render data each kind of atom draws itself with, in its own coordinates: its
    /// background colour, then what it shows (text, symbol, image, outline). Text is black, in the
    /// atom's font or a 12 point one, single lines centred in buttons and labels, wrapped from the
    /// top left in message windows. Atoms of other kinds stand as a placeholder of their background.
    /// </summary>
    internal static class AtomRenderDataBuilder
    {
        private static readonly Color TextColor = Color.Black;
        private static readonly Color GridColor = Color.LightGray;
        private const float DefaultFontSize = 12;
        private const float CaretWidth = 2;

        /// <summary>
        /// One renderer-ready callback per video, so that it is called only once.
        /// </summary>
        private static readonly ConditionalWeakTable<Video, IRubiconCallback> _rendererReadyCallbacks = new ConditionalWeakTable<Video, IRubiconCallback>();

        public static AtomRenderData Build(Atom.Atom atom, AtomDC dc)
        {
            switch (atom)
            {
                case MainWindow mainWindow:
                    return new MainWindowRenderData { CaretRect = GetCaret(mainWindow, dc) };

                case Page page:
                    return new PageRenderData
                    {
                        Background = GetBackground(page),
                        BackgroundImage = GetBackgroundImage(page),
                        GridLines = GetGridLines(page, dc.PageLayout)
                    };

                case FreeformButton freeformButton:
                    return GetFreeformButton(freeformButton);

                case Button button:
                    return GetButton(button, dc);

                case SmartSym smartSym:
                    return new SmartSymRenderData
                    {
                        Image = new ImageDrawShape
                        {
                            ImageSrc = smartSym.SymbolRef?.Image,
                            Rect = GetImageRect(smartSym.SymbolRef?.Image, smartSym.ClientRect)
                        },
                        LabelRenderData = string.IsNullOrEmpty(smartSym.Text)
                            ? null
                            : new LabelRenderData { Shapes = new List<IDrawShape> { GetCenteredText(smartSym.Text, GetFont(null), smartSym.ClientRect, dc, true) } }
                    };

                case Label label:
                    return new LabelRenderData { Shapes = GetBackgroundAndText(label, label.Text, label.Font, dc, false) };

                case MessageWindow messageWindow:
                    return new MessageWindowRenderData
                    {
                        Background = GetBackground(messageWindow),
                        Text = GetMessageText(messageWindow, dc),
                        Misspellings = new List<IDrawShape>()
                    };

                case Video video:
                    return GetVideo(video);

                case Tab tab:
                    return new TabRenderData { Background = GetBackground(tab), GridLines = new List<IDrawShape>() };

                default:
                    return new PlaceholderAtomRenderData { RectShape = GetBackgroundRect(atom) };
            }
        }

        #region atoms

        private static ButtonRenderData GetButton(Button button, AtomDC dc)
        {
            // A button with a symbol shows its text under it; one without shows it in the middle.
            return new ButtonRenderData
            {
                Background = GetBackgroundAndText(button, button.Text, button.Font, dc, button.SmartSymbol != null),
                BackgroundImage = GetBackgroundImage(button),
                GridLines = new List<IDrawShape>()
            };
        }

        private static FreeformButtonRenderData GetFreeformButton(FreeformButton button)
        {
            var points = new List<AtomPoint>();
            foreach (var vertex in button.VertexArray)
                points.Add(new AtomPoint((int)Math.Round(vertex.X * button.Size.Width), (int)Math.Round(vertex.Y * button.Size.Height)));

            var color = button.BgColor?.CurVal ?? Color.Empty;
            return new FreeformButtonRenderData
            {
                Points = points,
                Brush = color.A > 0 ? new Brush(color) : null,
                GridLines = new List<IDrawShape>()
            };
        }

        private static VideoRenderData GetVideo(Video video)
        {
            var videoRect = new AtomRectF(video.ClientRect);
            var previewImage = video.PreviewImage?.GetSymbolRef(AtomImageType.Normal)?.Image;

            IRubiconCallback onRendererReady = null;
            if (RubiconCallbackBuilder.Instance != null)
            {
                // Once the renderer can take the video, its player is made and its file loaded.
                onRendererReady = _rendererReadyCallbacks.GetValue(video, v => RubiconCallbackBuilder.Instance.Create<string>(atomId =>
                {
                    if (v.MediaPlayer == null)
                        v.CreateMediaPlayer();
                    v.Preload();
                }));
            }

            return new VideoRenderData
            {
                Background = GetBackground(video),
                VideoRect = videoRect,
                PreviewImage = new ImageDrawShape { ImageSrc = previewImage, Rect = GetImageRect(previewImage, video.ClientRect) },
                OnRendererReady = onRendererReady,
                PlayOnLoad = video.PlayOnLoad
            };
        }

        /// <summary>
        /// The caret of the window's caret owner while it shows: CaretWidth wide and a line high,
        /// after the owner's last character, in window coordinates.
        /// </summary>
        private static RectDrawShape GetCaret(MainWindow mainWindow, AtomDC dc)
        {
            var owner = mainWindow.CaretOwner;
            if (owner == null || !mainWindow.CaretVisible)
                return null;

            var font = GetFont(owner.Font);
            var lines = WrapText(owner.Text, font, owner.ClientRect.Width, dc.TextMeasurementService);
            var lastLine = lines[lines.Count - 1];
            var size = MeasureText(lastLine, font, dc);
            float x = Math.Max(0, Math.Min(size.Width, owner.ClientRect.Width - CaretWidth));
            var caret = new RectangleF(owner.ClientRect.X + x, owner.ClientRect.Y + (lines.Count - 1) * size.Height, CaretWidth, size.Height);

            var screenMatrix = owner.ScreenMatrix;
            var topLeft = caret.Location;
            var bottomRight = new PointF(caret.Right, caret.Bottom);
            screenMatrix.TransformPoint(ref topLeft);
            screenMatrix.TransformPoint(ref bottomRight);

            return new RectDrawShape
            {
                Rect = new AtomRectF(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y),
                Fill = new Brush(TextColor)
            };
        }

        #endregion

        #region shapes

        /// <summary>
        /// The atom's background with its text, where it has any, centred over it.
        /// </summary>
        private static List<IDrawShape> GetBackgroundAndText(Atom.Atom atom, string text, FontDescr font, AtomDC dc, bool atBottom)
        {
            var shapes = GetBackground(atom);
            if (!string.IsNullOrEmpty(text))
                shapes.Add(GetCenteredText(text, GetFont(font), atom.ClientRect, dc, atBottom));
            return shapes;
        }

        private static List<IDrawShape> GetBackground(Atom.Atom atom)
        {
            var shapes = new List<IDrawShape>();
            var rect = GetBackgroundRect(atom);
            if (rect != null)
                shapes.Add(rect);
            return shapes;
        }

        /// <summary>
        /// The atom's whole area filled with its background colour; null when it has none.
        /// </summary>
        private static RectDrawShape GetBackgroundRect(Atom.Atom atom)
        {
            var color = atom.BgColor?.CurVal ?? Color.Empty;
            if (color.A == 0)
                return null;

            return new RectDrawShape { Rect = new AtomRectF(atom.LocalRect), Fill = new Brush(color) };
        }

        private static AtomBackgroundImageRenderData GetBackgroundImage(Atom.Atom atom)
        {
            var image = atom.BackgroundAtomImage?.GetSymbolRef(AtomImageType.Normal)?.Image;
            if (image == null)
                return null;

            return new AtomBackgroundImageRenderData { ImageSrc = image, Rect = new AtomRect(atom.LocalRect), WrapMode = AtomImageWrap.Clamp };
        }

        /// <summary>
        /// The grid of the layout over the current page, its spacing turned from window into page
        /// units; none unless the layout shows the grid.
        /// </summary>
        private static List<IDrawShape> GetGridLines(Page page, PageLayout pageLayout)
        {
            var lines = new List<IDrawShape>();
            if (pageLayout == null || !pageLayout.GridVisible || page != page.MainWindow?.CurrentPage)
                return lines;

            float spacingX = page.Scale.X > 0 ? pageLayout.GridSpacingX / page.Scale.X : 0;
            float spacingY = page.Scale.Y > 0 ? pageLayout.GridSpacingY / page.Scale.Y : 0;
            var size = page.Size;
            if (spacingX > 0)
            {
                for (float x = spacingX; x < size.Width; x += spacingX)
                    lines.Add(new LineDrawShape { Start = new AtomPointF(x, 0), End = new AtomPointF(x, size.Height), Pen = new Pen(GridColor, 1) });
            }

            if (spacingY > 0)
            {
                for (float y = spacingY; y < size.Height; y += spacingY)
                    lines.Add(new LineDrawShape { Start = new AtomPointF(0, y), End = new AtomPointF(size.Width, y), Pen = new Pen(GridColor, 1) });
            }

            return lines;
        }

        /// <summary>
        /// The image scaled into the area with its aspect kept, centred.
        /// </summary>
        private static AtomRectF GetImageRect(IImage image, Rectangle area)
        {
            if (image == null || !image.IsValid)
                return new AtomRectF(area);

            var rect = PelteMex.Core.Common.AspectRect(image.Width, image.Height, area.Width, area.Height, HorizontalJust.Center, VerticalJust.Center, true);
            rect.Offset(area.Location);
            return new AtomRectF(rect);
        }

        /// <summary>
        /// One line of text centred across the area: in its middle, or along its bottom edge.
        /// </summary>
        private static TextDrawShape GetCenteredText(string text, AtomFont font, Rectangle area, AtomDC dc, bool atBottom)
        {
            var size = MeasureText(text, font, dc);
            float y = atBottom ? area.Bottom - size.Height : area.Y + (area.Height - size.Height) / 2;
            return new TextDrawShape
            {
                Text = text,
                Font = font,
                TextColor = TextColor,
                Rect = new AtomRectF(area.X + (area.Width - size.Width) / 2, y, size.Width, size.Height)
            };
        }

        private static List<IDrawShape> GetMessageText(MessageWindow messageWindow, AtomDC dc)
        {
            var shapes = new List<IDrawShape>();
            var font = GetFont(messageWindow.Font);
            var area = messageWindow.ClientRect;
            float y = area.Y;
            foreach (var line in WrapText(messageWindow.Text, font, area.Width, dc.TextMeasurementService))
            {
                var size = MeasureText(line, font, dc);
                if (line.Length > 0)
                    shapes.Add(new TextDrawShape { Text = line, Font = font, TextColor = TextColor, Rect = new AtomRectF(area.X, y, size.Width, size.Height) });
                y += size.Height;
            }

            return shapes;
        }

        #endregion

        #region text

        private static AtomFont GetFont(FontDescr font)
        {
            return font == null ? new AtomFont { Size = DefaultFontSize } : AtomDC.ToAtomFont(font);
        }

        /// <summary>
        /// Width and height of the text; without a measurement service, no width and the font
        /// size as height.
        /// </summary>
        private static SizeF MeasureText(string text, AtomFont font, AtomDC dc)
        {
            var measurement = dc.TextMeasurementService?.MeasureText(new TextMeasureRequest(text ?? string.Empty, font));
            return measurement == null ? new SizeF(0, font.Size) : new SizeF(measurement.Width, measurement.Height);
        }

        /// <summary>
        /// The lines the text takes in the width: broken at its line breaks, then at the last white
        /// space that fits, or at any character where no white space does. Never empty: no text is
        /// one empty line. Without a measurement service only the line breaks count.
        /// </summary>
        internal static List<string> WrapText(string text, AtomFont font, float maxWidth, ITextMeasurementService textMeasurementService)
        {
            var lines = new List<string>();
            foreach (var paragraph in (text ?? string.Empty).Split('\n'))
            {
                var rest = paragraph.TrimEnd('\r');
                while (textMeasurementService != null && maxWidth > 0 && rest.Length > 0
                       && textMeasurementService.MeasureText(new TextMeasureRequest(rest, font)).Width > maxWidth)
                {
                    int split = textMeasurementService.SplitAt(new TextSplitRequest(rest, font, maxWidth));
                    if (split < 0)
                        split = textMeasurementService.SplitAtExact(new TextSplitRequest(rest, font, maxWidth));
                    if (split < 0)
                        break;

                    lines.Add(rest.Substring(0, split + 1).TrimEnd());
                    rest = rest.Substring(split + 1).TrimStart();
                }

                lines.Add(rest);
            }

            return lines;
        }

        #endregion
    }
}
