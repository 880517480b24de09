/*
 * Models a Pronto signal as a frequency word plus burst and repeat lists of wave pairs, and writes
 * it back out as Pronto hex text. Equality is tolerant: the frequency and every level need only
 * lie within 20% of the other signal's values.
 */
namespace Briteza.IrAbstractionComponent.Utilities {
    using System;

    internal class ProntoSignal : IEquatable<ProntoSignal> {
        public ProntoSignal() {
            BurstData = new ProntoSignalData();
            RepeatData = new ProntoSignalData();
        }

        public ushort Frequency { get; set; }

        /// <summary>
        /// A null list counts as zero pairs.
        /// </summary>
        public ushort BurstDataCount => (ushort)(BurstData?.Count ?? 0);

        public ushort RepeatDataCount => (ushort)(RepeatData?.Count ?? 0);

        public ProntoSignalData BurstData { get; set; }

        public ProntoSignalData RepeatData { get; set; }
        
        public bool Equals(ProntoSignal other) {
            if (other == null) {
                return false;
            }

            return 
                Frequency.IsIrLevelClose(other.Frequency) && 
                BurstData.Equals(other.BurstData) && 
                RepeatData.Equals(other.RepeatData);
        }

        public override int GetHashCode() {
            return Frequency.GetHashCode() ^ BurstData.GetHashCode() ^ RepeatData.GetHashCode();
        }

        public override string ToString() {
            // The header is four 4-digit hex words: 0000, frequency, burst pair count and repeat
            // pair count. For example, frequency 109 with one burst pair (16, 32) gives 0000 006D
            // 0001 0000 0010 0020.
            var toReturn = string.Format("{0:X4} {1:X4} {2:X4} {3:X4}", 0, Frequency, BurstDataCount, RepeatDataCount);
            if (BurstDataCount > 0) {
                toReturn += string.Format(" {0}", BurstData);
            }
            if (RepeatDataCount > 0) {
                toReturn += string.Format(" {0}", RepeatData);
            }
            return toReturn;
        }
    }
}
