/*
 * Colour held as one packed 32-bit ARGB int, with alpha in the top byte and blue in the bottom
 * byte. Each channel property reads or writes its own byte.
 */
namespace Briteza.Atlas.Types
{
    public class BritezaAtlasColor
    {
        public BritezaAtlasColor(uint argb)
        {
            // Reinterprets the bits, so 0xFF000000 becomes a negative int.
            ARGB = (int)argb;
        }

        public BritezaAtlasColor(int argb)
        {
            ARGB = argb;
        }

        /// <summary>
        /// ARGB starts at 0, and each setter ORs its channel into place.
        /// </summary>
        public BritezaAtlasColor(int a, int r, int g, int b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public int ARGB { get; set; }

        public int R
        {
            get => MaskAndShiftRight(ARGB, 0x00FF0000, 16);
            set => ARGB = ShiftOverwrite(ARGB, 0xFF00FFFF, value, 16);
        }
        public int G
        {
            get => MaskAndShiftRight(ARGB, 0x0000FF00, 8);
            set => ARGB = ShiftOverwrite(ARGB, 0xFFFF00FF, value, 8);
        }
        public int B
        {
            get => MaskAndShiftRight(ARGB, 0x000000FF, 0);
            set => ARGB = ShiftOverwrite(ARGB, 0xFFFFFF00, value, 0);
        }
        public int A
        {
            get => MaskAndShiftRight(ARGB, 0xFF000000, 24);
            set => ARGB = ShiftOverwrite(ARGB, 0x00FFFFFF, value, 24);
        }

        private static int MaskAndShiftRight(int value, uint mask, int shift)
        {
            // The int & uint operation is done in long. The mask removes the sign extension, so A
            // on 0xFF000000 gives 255, not -1.
            return (int)((value & mask) >> shift);
        }

        private static int ShiftOverwrite(int original, uint mask, int value, int shift)
        {
            // Keeps the other channels. The value is not masked, so it should be 0..255; higher
            // bits would spill into the neighbouring channel.
            var existing = (int)(original & mask);
            var overwrite = value << shift;
            return existing | overwrite;
        }
    }
}
