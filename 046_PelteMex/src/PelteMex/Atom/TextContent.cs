using System;
using System.Collections.Generic;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// An atom's text laid out into lines for a text box of the given size. Each line break of the
    /// text starts a new line, and lines longer than the box's width are wrapped after white space,
    /// or inside a word that alone is too wide. Text is measured through the owner's main window
    /// device context.
    /// </summary>
    public class TextContent
    {
        private readonly List<TextLine> _lines = new List<TextLine>();

        /// <summary>
        /// singleLine keeps each line of the text whole, however wide. What isAutomatic changes is
        /// shown nowhere; the only caller passes false, and the layout does not use it.
        /// </summary>
        public TextContent(Atom owner, string text, int width, int height, FontDescr style, ParaFormat paraFormat,
            VerticalJust vertJust, bool singleLine, bool isAutomatic)
        {
            Owner = owner;
            Width = width;
            Height = height;
            Style = style;
            ParaFormat = paraFormat;
            VertJust = vertJust;

            if (!string.IsNullOrEmpty(text))
            {
                Layout(owner.MainWindow.DC, text, singleLine);
            }
        }

        public Atom Owner { get; }

        public int Width { get; }

        public int Height { get; }

        public FontDescr Style { get; }

        public ParaFormat ParaFormat { get; }

        public VerticalJust VertJust { get; }

        /// <summary>
        /// Null when there is no text.
        /// </summary>
        public TextLine GetFirstLine()
        {
            return _lines.Count > 0 ? _lines[0] : null;
        }

        /// <summary>
        /// The line after the given one; null after the last.
        /// </summary>
        public TextLine NextLine(TextLine line)
        {
            return line.Index + 1 < _lines.Count ? _lines[line.Index + 1] : null;
        }

        /// <summary>
        /// The last line that still fits in the box's height when the lines are set from start
        /// down: whole lines only, or with partial also a line cut off by the bottom. Start itself
        /// is always visible, even when it is taller than the box.
        /// </summary>
        public TextLine GetLastVisibleLine(TextLine start, bool partial)
        {
            var last = start;
            float top = 0;
            for (var line = start; line != null; line = NextLine(line))
            {
                float bottom = top + line.Height;
                if (line != start && (partial ? top >= Height : bottom > Height))
                {
                    break;
                }

                last = line;
                top = bottom;
            }

            return last;
        }

        private void Layout(IAtomDC dc, string text, bool singleLine)
        {
            foreach (var paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                var rest = paragraph;
                do
                {
                    var lineText = rest;
                    if (!singleLine && dc.MeasureText(rest, Style).Width > Width)
                    {
                        int split = dc.SplitAt(rest, Style, Width);
                        if (split < 0)
                        {
                            split = dc.SplitAtExact(rest, Style, Width);
                        }

                        // A line takes at least one character, so the layout always moves on.
                        lineText = rest.Substring(0, Math.Max(split, 0) + 1);
                    }

                    rest = rest.Substring(lineText.Length);
                    // An empty line is as high as a space.
                    float height = dc.MeasureText(lineText.Length > 0 ? lineText : " ", Style).Height;
                    _lines.Add(new TextLine(_lines.Count, lineText, height));
                }
                while (rest.Length > 0);
            }
        }
    }
}
