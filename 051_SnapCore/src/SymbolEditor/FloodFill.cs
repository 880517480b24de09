/*
 * Fills a region of an SKBitmap in place and returns the bounds it touched. The seed pixel chooses
 * a match rule, held in _testMask, _testClr and _testAlpha, which ScanLeft, ScanRight and
 * SearchRight all share. DrawHorizontalLine writes each matching run through the bitmap's raw
 * pixel pointer. In continuous mode a scanline fill keeps pending spans on a linked stack of
 * LineNode records, recycles them through a free list, and widens _minX.._maxY as it visits rows.
 * Otherwise every matching pixel inside the clip area is filled. Fill must store the bitmap before
 * the helpers run, because they all read _skBitmap.
 */
using System;
using System.Drawing;

using SkiaSharp;

using Snap.Core.Common;

using static System.Runtime.InteropServices.Marshal;

namespace Snap.Core.SymbolEditor
{
    /// <summary>
    /// Flood fill processing on bitmap images.
    /// </summary>
    internal class FloodFill
    {
        private SKBitmap _skBitmap;
        private int _minX;
        private int _maxX;
        private int _minY;
        private int _maxY;
        private const int CLR_INVALID = 0;
        /// <summary>
        /// Seed colour after masking: a pixel joins the fill only if it equals this value under
        /// _testMask.
        /// </summary>
        private uint _testClr;
        private uint _testMask;
        private uint _fillClr;
        private bool _erase;
        /// <summary>
        /// True when a translucent fill goes over a seed that is not transparent;
        /// DrawHorizontalLine then takes each pixel's alpha from a lookup table instead of writing
        /// _fillClr as is.
        /// </summary>
        private bool _blend;
        /// <summary>
        /// Alpha bits that a matching pixel must not have: fully opaque for a transparent seed,
        /// zero otherwise.
        /// </summary>
        private uint _testAlpha;
        /// <summary>
        /// Row of the span popped last; PopLine prefers pending spans on this row. Reset to -1 at
        /// the start of each fill.
        /// </summary>
        private int _lastY;
        /// <summary>
        /// Stack of pending spans, with the most recently pushed span at the head.
        /// </summary>
        private LineNode _lineList;
        /// <summary>
        /// Nodes kept for reuse by PushLine, so repeated fills allocate few new LineNodes.
        /// </summary>
        private LineNode _freeList;
        private LineNode _visitList;
        private IntPtr _multiplyTbl;
        private IntPtr _interpolateTbl;

        /// <summary>
        /// One pending span: columns x1..x2 on row y, to be carried on to row y + dy, where dy is
        /// +1 or -1.
        /// </summary>
        private class LineNode
        {
            public LineNode next;
            public LineNode prev;
            public int x1;
            public int x2;
            public int y;
            public int dy;
        }

        /// <summary>
        /// Shared 256x256 byte lookup tables in unmanaged memory, indexed as row * 256 + column,
        /// built once and used by every FloodFill.
        /// </summary>
        private class AlphaBlit
        {            
            private static bool _inited;
            private static IntPtr _ratioTbl;
            public static IntPtr InterpolateTbl { get; private set; }
            public static IntPtr MultiplyTbl { get; private set; }

            public static void init()
            {
                // The tables are built only on the first call; later calls reuse them.
                if (_inited)
                {
                    return;
                }

                int i, j;
                
                // multiply alpha table
                MultiplyTbl = AllocHGlobal(0x10000);
                IntPtr PmultiplyTbl = MultiplyTbl;
                for (i = 0; i < 256; i++)
                {
                    for (j = 0; j < 256; j++)
                    {
                        WriteByte(PmultiplyTbl, (byte)(i * j / 255));
                        PmultiplyTbl = IntPtr.Add(PmultiplyTbl, 1);
                    }
                }

                // arbitrary ratio alpha table
                _ratioTbl = AllocHGlobal(0x10000);
                // InterpolateTbl[i * 256 + j] = i + (255 - i) * j / 255; for example i = 128 and j
                // = 55 give 128 + 27 = 155, and j = 255 gives 255 for every i.
                InterpolateTbl = AllocHGlobal(0x10000);
                IntPtr PInterpolateTbl = InterpolateTbl;
                for (i = 0; i < 256; i++)
                {
                    for (j = 0; j < 256; j++)
                    {
                        WriteByte(PInterpolateTbl, (byte)(i + ((255 - i) * j / 255)));
                        PInterpolateTbl = IntPtr.Add(PInterpolateTbl, 1);
                    }
                }

                IntPtr PRatioTbl = _ratioTbl;
                for (j = 0; j < 256; j++)
                {
                    WriteByte(PRatioTbl, (byte)(255 - j));
                    PRatioTbl = IntPtr.Add(PRatioTbl, 1);
                }
                for (i = 1; i < 255; i++)
                {
                    for (j = 0; j < 256; j++)
                    {
                        WriteByte(PRatioTbl, (byte)(255 - j + (i * j / 255)));
                        PRatioTbl = IntPtr.Add(PRatioTbl, 1);
                    }
                }
                for (j = 0; j < 256; j++)
                {
                    WriteByte(PRatioTbl, (byte)255);
                    PRatioTbl = IntPtr.Add(PRatioTbl, 1);
                }

                _inited = true;
            }

            public static void Dispose()
            {
                // Each table is freed once and its pointer zeroed, so a second Dispose does
                // nothing.
                if (MultiplyTbl != IntPtr.Zero)
                {
                    FreeHGlobal(MultiplyTbl);
                    MultiplyTbl = IntPtr.Zero;
                }
                if (_ratioTbl != IntPtr.Zero)
                {
                    FreeHGlobal(_ratioTbl);
                    _ratioTbl = IntPtr.Zero;
                }
                if (InterpolateTbl != IntPtr.Zero)
                {
                    FreeHGlobal(InterpolateTbl);
                    InterpolateTbl = IntPtr.Zero;
                }
            }

            ~AlphaBlit()
            {
                Dispose();
            }
        }

        public FloodFill() { }

        /// <summary>
        /// Flood a fill operation on the provided BitMap.
        /// </summary>
        /// <param name="bmp">The BitMap to be processed.</param>
        /// <param name="clip_rect">A rect to bind the operation to.</param>
        /// <param name="x">The X coordinate to start.</param>
        /// <param name="y">The Y coordinate to start.</param>
        /// <param name="color">The fill color.</param>
        /// <param name="continuous">Whether or not the fill should have continuous filling.</param>
        /// <returns>Rect of the filled area.</returns>
        public SKRect Fill(SKBitmap bmp, Rectangle? clip_rect, int x, int y, SKColor color, bool continuous)
        {
            // The pixel helpers read the bitmap from this field; this entry point never erases.
            _skBitmap = bmp;
            return _Fill(bmp, clip_rect, x, y, color, continuous, false);
        }
       
        private SKRect _Fill(SKBitmap bmp, Rectangle? clip_rect, int x, int y, SKColor color, bool continuous, bool erase)
        {
            if (bmp == null)
            {
                return SKRect.Empty;
            }
           
            // The colour is taken as a uint with alpha in the top byte; a zero alpha returns Empty
            // without touching the bitmap.
            _fillClr = (uint)color;
            byte fill_alpha = (byte)(_fillClr >> 24);
            if (fill_alpha == 0)
            {
                return SKRect.Empty;
            }

            SKColor test_clr;
            int min_x, max_x, min_y, max_y, left;
            byte test_alpha;

            _lastY = -1;

            // The tables must exist before their pointers are copied for DrawHorizontalLine.
            FloodFill.AlphaBlit.init();
            _interpolateTbl = FloodFill.AlphaBlit.InterpolateTbl;
            _multiplyTbl = FloodFill.AlphaBlit.MultiplyTbl;

            // A seed outside the bitmap returns Empty.
            if (x < 0 || bmp.Width <= x || y < 0 || bmp.Height <= y)
            {
                return Return(false);
            }

            test_clr = bmp.GetPixel(x, y);
            test_alpha = test_clr.Alpha;

            // When erasing, a transparent seed has nothing to remove. Otherwise the fill colour
            // becomes the seed colour nudged by one in each channel, so erased pixels stop
            // matching.
            if (erase)
            { 
                if (test_alpha == 0)
                {
                    return Return(false);
                }
                _fillClr = EraseColor(test_clr, fill_alpha);
            }

            _erase = erase;
            // Transparent seed: a pixel matches when its alpha is zero, whatever its RGB. Other
            // seeds: a pixel matches when its low 24 bits equal the seed's and its alpha is not
            // zero.
            if (test_alpha == 0)
            {
                _testMask = 0xff000000;
                _testClr = 0x00000000;
                _testAlpha = 0xff000000;
                _blend = false;
            }
            else
            {
                _testMask = 0x00ffffff;
                _testClr = test_clr.ToUint() & _testMask;
                _testAlpha = 0;
                // An opaque fill is written as is. A translucent fill is first mixed with the seed
                // colour by BlendColor.
                if (fill_alpha == 255)
                {
                    _blend = false;
                }
                else
                {
                    _blend = true;
                    _fillClr = BlendColor(_fillClr, test_clr.ToUint(), fill_alpha);
                }
            }

            // If the fill colour would itself pass the match rule, filled pixels could not be told
            // apart from unfilled ones, so the fill is refused.
            if (!_erase && (_fillClr & _testMask) == _testClr && (_fillClr & 0xff000000) != _testAlpha)
            {
                return Return(false);
            }

            // The clip defaults to the whole bitmap. A clip edge is used only when it lies
            // strictly between 0 and the last column or row; for example, on a 100-wide bitmap,
            // Left = 10 and Right = 150 clip x to 10..99.
            max_x = bmp.Width - 1;
            max_y = bmp.Height - 1;
            min_x = min_y = 0;

            if (clip_rect.HasValue)
            {
                if (clip_rect.Value.Left > 0 && clip_rect.Value.Left < max_x)
                {
                    min_x = clip_rect.Value.Left;
                }
                if (clip_rect.Value.Right > 0 && clip_rect.Value.Right < max_x)
                {
                    max_x = clip_rect.Value.Right;
                }
                if (clip_rect.Value.Top > 0 && clip_rect.Value.Top < max_y)
                {
                    min_y = clip_rect.Value.Top;
                }
                if (clip_rect.Value.Bottom > 0 && clip_rect.Value.Bottom < max_y)
                {
                    max_y = clip_rect.Value.Bottom;
                }
            }

            // A seed outside the clip returns Empty.
            if (x < min_x || max_x < x || y < min_y || max_y < y)
            {
                return Return(false);
            }

            // Continuous ( Cascade )
            if (!continuous)
            {
                // Non-continuous mode walks every row: SearchRight finds the next matching pixel,
                // ScanRight finds the end of its run, and the run is drawn. Runs need not connect
                // to the seed, and the returned bounds are the whole clip area.
                for (y = min_y; y <= max_y; y++)
                {
                    x = min_x;
                    while (x < max_x)
                    {
                        x = SearchRight(x, y, max_x);
                        if (x > max_x) { break; }

                        left = ScanRight(x, y, max_x);
                        DrawHorizontalLine(x, left - 1, y);
                        x = left;
                    }
                }

                _minX = min_x;
                _maxX = max_x;
                _minY = min_y;
                _maxY = max_y;
                return Return(true);
            }

            MakeList();

            // The bounds start at the seed and grow as spans are popped.
            _minX = _maxX = x;
            _minY = _maxY = y;

            // Finds the seed's run: with matching columns 3..8 and a seed at 5, ScanLeft returns
            // 2, so left = 3, and ScanRight returns 9, so x = 8.
            left = ScanLeft(x, y, min_x) + 1;
            x = ScanRight(x, y, max_x) - 1;
            // The seed span is pushed twice. The second push (row y + 1, dy = -1) is popped first
            // and brings the loop back to row y, which is drawn before the fill moves upward. The
            // first push carries the fill downward from row y.
            PushLine(left, x, y, 1);
            PushLine(left, x, ++y, -1);

            while (_lineList != null)
            {
                int x1, x2, dy;

                PopLine(out x1, out x2, out y, out dy);
                // The row to process is the span's row plus dy; rows outside the clip are dropped.
                y += dy;

                if (y < min_y || max_y < y)
                {
                    continue;
                }

                // update bounds
                if (x1 < _minX)
                {
                    _minX = x1;
                }
                else if (x2 > _maxX)
                {
                    _maxX = x2;
                }
                if (y < _minY)
                {
                    _minY = y;
                }
                else if (y > _maxY)
                {
                    _maxY = y;
                }

                // ScanLeft from x1 shows whether x1 still matches on this row: left <= x1 means it
                // does, and the run starts at left.
                left = ScanLeft(x1, y, min_x) + 1;
                if (left <= x1)
                {
                    // Extends the run to the right from x1 + 1; x becomes the run's last matching
                    // column.
                    x = ScanRight(x1 + 1, y, max_x) - 1;
                    DrawHorizontalLine(left, x, y);

                    // if the scan going from right to left
                    // generated the same min or max x coordinates that the 
                    // last scan going from left to right did, then we push
                    // the line backward. this has to do with hole detection
                    if (x1 - 1 <= left && x <= x2 + 1)
                    {
                        PushLine(left, x, y, dy);
                    }
                    else
                    {
                        // The run spills past the parent span, so the overhang is also pushed in
                        // the opposite direction. If only the right side spills, columns x2 + 2..x
                        // go back; if only the left side spills, left..x1 - 2 go back; otherwise
                        // the whole run does. For example, parent 10..20 and run 10..30 push
                        // 22..30 back.
                        if (left == x1)
                        {
                            PushLine(x2 + 2, x, y, -dy);
                        }
                        else if (x == x2)
                        {
                            PushLine(left, x1 - 2, y, -dy);
                        }
                        else
                        {
                            PushLine(left, x, y, -dy);
                        }
                        PushLine(left, x, y, dy);
                    }
                    x++;
                }
                else
                {
                    // x1 did not match, so the search for later runs starts from x1.
                    x = x1;
                }

                // Looks for further runs that start inside the parent span; each run may extend
                // past x2 as far as max_x.
                while (x < x2)
                {
                    x = SearchRight(x + 1, y, x2);
                    if (x > x2)
                    {
                        // finished during search right
                        break;
                    }
                    left = x;

                    x = ScanRight(left + 1, y, max_x) - 1;
                    DrawHorizontalLine(left, x, y);

                    // if the scan going from right to left
                    // generated the same min or max x coordinates that the 
                    // last scan going from left to right did, then we push
                    // the line backward. this has to do with hole detection
                    if (x <= x2 + 1)
                    {
                        PushLine(left, x, y, dy);
                    }
                    else
                    {
                        // The run went past x2 + 1, so it is also pushed back in the opposite
                        // direction.
                        PushLine(left, x, y, -dy);
                        PushLine(left, x, y, dy);
                    }
                    x++;
                }
            }

            // Leftover nodes go back to the free list, so later fills on this instance reuse them.
            FreeList();

            return Return(true);
        }

        /// <summary>
        /// Returns Empty on failure. Otherwise it builds the rect from the inclusive pixel bounds,
        /// so a one-pixel fill gives a zero-size rect at that pixel.
        /// </summary>
        private SKRect Return(bool success)
        {
            if (!success)
            {
                return SKRect.Empty;
            }

            return new SKRect(_minX, _minY, _maxX, _maxY);
        }

        /// <summary>
        /// Mixes each of the three low bytes of clr1 over clr2, weighted by alpha, and stores alpha
        /// in the top byte; for example, alpha 128 with a channel of 255 over 0 gives 255 * 128 /
        /// 255 = 128.
        /// </summary>
        private uint BlendColor(uint clr1, uint clr2, byte alpha)
        {
            uint b1 = (clr1 & 0xff0000) >> 16;
            uint b2 = (clr2 & 0xff0000) >> 16;
            uint g1 = (clr1 & 0x00ff00) >> 8;
            uint g2 = (clr2 & 0x00ff00) >> 8;
            uint r1 = (clr1 & 0x0000ff);
            uint r2 = (clr2 & 0x0000ff);
            uint r3, g3, b3;

            // alpha belnd the color channels
            r3 = (uint)((r1 * alpha + r2 * (255 - alpha)) / 255);
            g3 = (uint)((g1 * alpha + g2 * (255 - alpha)) / 255);
            b3 = (uint)((b1 * alpha + b2 * (255 - alpha)) / 255);

            return (((uint)alpha << 24) | (b3 << 16) | (g3 << 8) | (r3));
        }

        /// <summary>
        /// Moves each channel one step, down from 255 and up otherwise, so the result differs from
        /// the seed in every channel; for example, 255,0,10 becomes 254,1,11.
        /// </summary>
        private uint EraseColor(SKColor color, byte alpha)
        {
            int r = color.Red;
            int g = color.Green;
            int b = color.Blue;

            r += r < 255 ? 1 : -1;
            g += g < 255 ? 1 : -1;
            b += b < 255 ? 1 : -1;

            return (uint)(alpha << 24 | (uint)(r << 16 | g << 8 | b));
        }

        /// <summary>
        /// Writes columns x1..x2 inclusive on row y straight into pixel memory. The address assumes
        /// 4 bytes per pixel and rows exactly Width * 4 bytes apart.
        /// </summary>
        private void DrawHorizontalLine(int x1, int x2, int y)
        {
            IntPtr pfirst = IntPtr.Add(_skBitmap.GetPixels(), (y * _skBitmap.Width + x1) * 4);

            if (_blend)
            {
                uint clr;
                byte a;

                // Blended writes keep the fill RGB and take alpha from a table row set by the
                // pixel's current alpha and a column of 255 minus the fill alpha. For example,
                // when not erasing, a current alpha of 128 and a fill alpha of 200 give
                // InterpolateTbl[128, 55] = 155.
                IntPtr table = _erase ? _multiplyTbl : _interpolateTbl;

                if (_erase)
                {
                    for (;x1 <= x2;x1++)
                    {
                        clr = (uint)ReadInt32(pfirst);
                        a = ReadByte(IntPtr.Add(table, ((int) (clr >> 24) << 8 | ((int)(255 - (_fillClr >> 24))))));
                        WriteInt32(pfirst, (int)(_fillClr & 0xffffff) | (a << 24));
                        pfirst = IntPtr.Add(pfirst, 4);
                    }
                }
                else
                {
                    for (; x1 <= x2; x1++)
                    {
                        clr = (uint)ReadInt32(pfirst);
                        a = ReadByte(IntPtr.Add(table, ((int)(clr >> 24) << 8 | ((int)(255 - (_fillClr >> 24))))));
                        WriteInt32(pfirst, (int)(_fillClr & 0xffffff) | (a << 24));
                        pfirst = IntPtr.Add(pfirst, 4);
                    }
                }
            }
            else
            {
                if (_erase)
                {
                    for (; x1 <= x2; x1++)
                    {
                        WriteInt32(pfirst, ((int)_fillClr & 0xffffff) | (255 - (int)_fillClr & unchecked((int)0xff000000)));
                        pfirst = IntPtr.Add(pfirst, 4);
                    }
                }
                else
                {
                    // An opaque fill overwrites each pixel with the fill colour.
                    for (; x1 <= x2; x1++)
                    {
                        WriteInt32(pfirst, (int)_fillClr);
                        pfirst = IntPtr.Add(pfirst, 4);
                    }
                }
            }

        }

        /// <summary>
        /// Walks left from x while pixels match; returns the first non-matching column, or xmin - 1
        /// if the run reaches xmin.
        /// </summary>
        private int ScanLeft(int x, int y, int xmin)
        {
            IntPtr p = IntPtr.Add(_skBitmap.GetPixels(), (y * _skBitmap.Width + x) * 4);

            for (; x >= xmin; x--)
            {
                uint clr = (uint)ReadInt32(p);
                if ((clr & _testMask) != _testClr || (clr & 0xff000000) == _testAlpha)
                {
                    return x;
                }
                p = IntPtr.Subtract(p, 4);
            }
            return xmin - 1;
        }

        /// <summary>
        /// Walks right from x while pixels match; returns the first non-matching column, or xmax +
        /// 1 if the run reaches xmax.
        /// </summary>
        private int ScanRight(int x, int y, int xmax)
        {
            IntPtr p = IntPtr.Add(_skBitmap.GetPixels(), (y * _skBitmap.Width + x) * 4);

            for (; x <= xmax; x++)
            {
                uint clr = (uint)ReadInt32(p);
                if ((clr & _testMask) != _testClr || (clr & 0xff000000) == _testAlpha)
                {
                    return x;
                }
                p = IntPtr.Add(p, 4);
            }
            return xmax + 1;
        }

        /// <summary>
        /// The inverse of ScanRight: returns the first matching column at or after x, or xmax + 1
        /// if none is found.
        /// </summary>
        private int SearchRight(int x, int y, int xmax)
        {
            IntPtr p = IntPtr.Add(_skBitmap.GetPixels(), (y * _skBitmap.Width + x) * 4);

            for (; x <= xmax; x++)
            {
                uint clr = (uint)ReadInt32(p);
                if ((clr & _testMask) == _testClr && (clr & 0xff000000) != _testAlpha)
                {
                    return x;
                }
                p = IntPtr.Add(p, 4);
            }
            return xmax + 1;
        }

        ~FloodFill()
        {
            while (_freeList != null)
            {
                LineNode next = _freeList.next;
                _freeList = null;
                _freeList = next;
            }
        }

        /// <summary>
        /// Makes sure the free list holds at least one node before spans are pushed.
        /// </summary>
        private void MakeList()
        {
            if (_freeList == null)
            {
                _freeList = new LineNode();
            }
        }

        private void FreeList()
        {
            LineNode next;
            while (_lineList != null)
            {
                next = _lineList.next;
                _lineList.next = _freeList;
                _freeList = _lineList;
                _lineList = next;
            }
            while (_visitList != null)
            {
                next = _visitList.next;
                _visitList.next = _freeList;
                _freeList = _visitList;
                _visitList = next;
            }
        }

        /// <summary>
        /// Pushes a span onto the head of _lineList, reusing a free node when one is available.
        /// </summary>
        private void PushLine(int x1, int x2, int y, int dy)
        {
            LineNode node = _freeList;
            if (node != null)
            {
                _freeList = _freeList.next;
            }
            else
            {
                node = new LineNode();
            }

            node.x1 = x1;
            node.x2 = x2;
            node.y = y;
            node.dy = dy;

            node.next = _lineList;
            _lineList = node;
        }

        /// <summary>
        /// Prefers a pending span after the head that lies on the row popped last, so work stays on
        /// one row; otherwise it takes the head. The node returns to the free list and _lastY is
        /// updated. On an empty list every output is zero.
        /// </summary>
        private void PopLine(out int x1, out int x2, out int y, out int dy)
        {
            if (_lineList == null)
            {
#pragma warning disable IDE0059 // Unnecessary assignment of a value
                x1 = x2 = y = dy = 0;
#pragma warning restore IDE0059 // Unnecessary assignment of a value
                return;
            }

            LineNode prev = _lineList;
            LineNode node = _lineList.next;

            for (; node != null; node = node.next)
            {
                if (node.y == _lastY)
                {
                    break;
                }
                prev = node;
            }

            if (node != null)
            {
                prev.next = node.next;
                if (prev.next != null)
                {
                    prev.next.prev = prev;
                }
                x1 = node.x1;
                x2 = node.x2;
                y = node.y;
                dy = node.dy;
            }
            else
            {
                x1 = _lineList.x1;
                x2 = _lineList.x2;
                y = _lineList.y;
                dy = _lineList.dy;

                node = _lineList;
                _lineList = _lineList.next;
                if (_lineList != null)
                {
                    _lineList.prev = null;
                }
            }

            node.next = _freeList;
            _freeList = node;

            _lastY = y;
        }
    }
}
