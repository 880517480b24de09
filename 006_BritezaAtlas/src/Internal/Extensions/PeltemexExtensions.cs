/*
 * Converts values between the Briteza Atlas types and the PelteMex and System.Drawing types in
 * both directions: mouse input, sizes, rectangles, points, colors, cursors and keyboard intents.
 * Each method is a stateless extension that copies fields across. Where the source has no match
 * the methods fall back: null mouse arguments and null colors become empty values, unmatched
 * cursors become Arrow and unmatched intents become None.
 */
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Commands;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Internal.Extensions;

namespace Briteza.Atlas.Internal.Extensions
{
    /// <summary>
    /// Conversions between Briteza types and the PelteMex and System.Drawing types.
    /// </summary>
    static class PeltemexExtensions
    {
        public static PelteMex.AtlasCore.Base.Input.MouseEventArgs ToPelteMexMouseEventArgs(this Types.BritezaAtlasMouseEventArgs args)
        {
            if (args == null)
            {
                // A null argument gives an event with no button and zero clicks, position and
                // delta instead of throwing.
                return new PelteMex.AtlasCore.Base.Input.MouseEventArgs(MouseButtons.None, 0, 0, 0, 0);
            }

            // Each flag is mapped on its own, so a combination of buttons stays combined and any
            // other Briteza flag is dropped.
            var button = MouseButtons.None;
            if (args.Button.HasFlag(Types.BritezaAtlasMouseButtons.Left)) { button = button | MouseButtons.Left; }
            if (args.Button.HasFlag(Types.BritezaAtlasMouseButtons.Middle)) { button = button | MouseButtons.Middle; }
            if (args.Button.HasFlag(Types.BritezaAtlasMouseButtons.Right)) { button = button | MouseButtons.Right; }
            if (args.Button.HasFlag(Types.BritezaAtlasMouseButtons.XButton1)) { button = button | MouseButtons.XButton1; }
            if (args.Button.HasFlag(Types.BritezaAtlasMouseButtons.XButton2)) { button = button | MouseButtons.XButton2; }

            // Clicks, X, Y and Delta are copied unchanged; only the button flags are translated.
            return new PelteMex.AtlasCore.Base.Input.MouseEventArgs(button, args.Clicks, args.X, args.Y, args.Delta);
        }

        public static System.Drawing.Size ToSystemDrawingSize(this Types.BritezaAtlasSize size)
        {
            return new System.Drawing.Size(size.Width, size.Height);
        }

        public static System.Drawing.Rectangle ToSystemDrawingRect(this Types.BritezaAtlasRect rect)
        {
            // Width and Height are rounded with Math.Round's default round-to-even rule, while
            // Left and Top are truncated toward zero. For example, Left 10.7, Width 20.5 and
            // Height 3.6 give X 10, width 20 and height 4.
            var width = (int)System.Math.Round(rect.Width);
            var height = (int)System.Math.Round(rect.Height);
            return new System.Drawing.Rectangle((int)rect.Left, (int)rect.Top, width, height);
        }

        public static System.Drawing.RectangleF ToSystemDrawingRectF(this Types.BritezaAtlasRect rect)
        {
            // Keeps the fractional coordinates that ToSystemDrawingRect would cut off.
            return new System.Drawing.RectangleF(rect.Left, rect.Top, rect.Width, rect.Height);
        }

        public static Types.BritezaAtlasRect ToBritezaAtlasRect(this System.Drawing.Rectangle rect)
        {
            return new Types.BritezaAtlasRect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static Types.BritezaAtlasRect ToBritezaAtlasRect(this PelteMex.Rubicon.Drawing.AtomRenderers.RenderData.AtomRect rect)
        {
            return new Types.BritezaAtlasRect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static Types.BritezaAtlasRect ToBritezaAtlasRect(this PelteMex.Rubicon.Drawing.AtomRenderers.RenderData.AtomRectF rect)
        {
            return new Types.BritezaAtlasRect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static Types.BritezaAtlasPoint ToBritezaAtlasPoint(this System.Drawing.Point pt)
        {
            return new Types.BritezaAtlasPoint(pt.X, pt.Y);
        }

        public static System.Drawing.Point ToSystemDrawingPoint(this Types.BritezaAtlasPoint point)
        {
            return new System.Drawing.Point(point.X, point.Y);
        }

        public static Types.BritezaAtlasColor ToBritezaAtlasColor(this System.Drawing.Color? color)
        {
            if (color == null)
            {
                // Transparent when null is passed in.
                return new Types.BritezaAtlasColor(0, 0, 0, 0);
            }

            // ToArgb packs alpha in the top byte, so an opaque color is negative as an int; opaque
            // red, for example, is -65536. The unchecked cast keeps the same bit pattern as
            // 4294901760 instead of overflowing in a checked context.
            return new Types.BritezaAtlasColor(unchecked((uint)color.Value.ToArgb()));
        }

        public static BritezaAtlasMousePointer ToBritezaAtlasMousePointer(this AtomCursor atomCursor)
        {
            // Only IBeam and Hand have a match; every other cursor falls back to Arrow.
            if (atomCursor == AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors.IBeam) { return BritezaAtlasMousePointer.IBeam; }
            if (atomCursor == AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors.Hand) { return BritezaAtlasMousePointer.Hand; }
            return BritezaAtlasMousePointer.Arrow;
        }

        public static BritezaAtlasKeyboardIntent ToBritezaAtlasKeyboardIntent(this KeyboardIntent intent)
        {
            switch (intent)
            {
                case KeyboardIntent.Text: return BritezaAtlasKeyboardIntent.Text;
                case KeyboardIntent.RichText: return BritezaAtlasKeyboardIntent.RichText;
                case KeyboardIntent.Number: return BritezaAtlasKeyboardIntent.Number;
                case KeyboardIntent.Internet: return BritezaAtlasKeyboardIntent.Internet;
                case KeyboardIntent.Phone: return BritezaAtlasKeyboardIntent.Phone;
                case KeyboardIntent.Datetime: return BritezaAtlasKeyboardIntent.Datetime;
                // Symbol has no Briteza counterpart and, like any value not listed, maps to None.
                case KeyboardIntent.Symbol:
                default: return BritezaAtlasKeyboardIntent.None;
            }
        }
    }
}
