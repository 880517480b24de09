/*
 * Immutable high/low duration pair of a Pronto signal, compared with a 20% tolerance, ordered by
 * total length and printed as two 4-digit hex words.
 */
namespace Briteza.IrAbstractionComponent.Utilities {
    using System;

    internal class ProntoSignalWavePair : IEquatable<ProntoSignalWavePair>, IComparable<ProntoSignalWavePair> {
        public ProntoSignalWavePair(ushort high, ushort low) {
            High = high;
            Low = low;
        }

        public ushort High { get; }

        public ushort Low { get; }

        public bool Equals(ProntoSignalWavePair other) {
            if (other == null) {
                return false;
            }

            // Each side must be within 20% of the other pair's value. Because the range is taken
            // from the argument, the result can depend on which pair is the argument.
            return High.IsIrLevelClose(other.High) && Low.IsIrLevelClose(other.Low);
        }

        public override int GetHashCode() {
            return High.GetHashCode() ^ Low.GetHashCode();
        }

        public override string ToString() {
            return string.Format("{0:X4} {1:X4}", High, Low);
        }

        /// <summary>
        /// Orders by High + Low. The sum is computed as int, so it cannot overflow; (10, 30) and
        /// (20, 20) compare as 0.
        /// </summary>
        public int CompareTo(ProntoSignalWavePair other) {
            if (High + Low > other.High + other.Low) {
                return 1;
            }
            if (High + Low < other.High + other.Low) {
                return -1;
            }
            return 0;
        }
    }
}
