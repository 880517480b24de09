/*
 * Parses Pronto hex text into ProntoSignal objects and offers helpers for tolerant wave-pair
 * lookup and byte printing. Parsing strips spaces and reads the header words. It then checks the
 * declared pair counts against the text length and fills burst data, then repeat data, from
 * consecutive 8-character groups.
 */
namespace Briteza.IrAbstractionComponent.Utilities {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    internal static class ProntoSignalUtilities {
        public static ProntoSignal ParseProntoString(string prontoString) {
            var prontoSignal = new ProntoSignal();

            var workString = prontoString.Replace(" ", "");
            // The 16-character header is required. Its first word is skipped here, and
            // IsProntoFormat is the check that it reads 0000.
            if (workString.Length < 16) {
                throw new Exceptions.SignalFormatException("Invalid pronto signal - could not be parsed");
            }

            var readIndex = 4;
            prontoSignal.Frequency = ushort.Parse(workString.Substring(readIndex, 4), NumberStyles.AllowHexSpecifier);
            readIndex += 4;
            var burstDataCount = ushort.Parse(workString.Substring(readIndex, 4), NumberStyles.AllowHexSpecifier);
            readIndex += 4;
            var repeatDataCount = ushort.Parse(workString.Substring(readIndex, 4), NumberStyles.AllowHexSpecifier);
            readIndex += 4;

            // Each pair takes 8 hex characters, so burst count 1 and repeat count 2 require
            // exactly 16 + 24 = 40 characters after space removal. Non-hex text makes ushort.Parse
            // throw FormatException.
            var signalCount = Convert.ToInt32((burstDataCount + repeatDataCount) * 8);
            if (signalCount != workString.Length - 16) {
                throw new Exceptions.SignalFormatException("Pronto signal data burst pairs present do not equal the amounts specified in the header");
            }

            if (burstDataCount > 0) {
                prontoSignal.BurstData = new ProntoSignalData();
                // i keeps the start offset while readIndex walks forward, so after this loop
                // readIndex already points at the first repeat pair.
                for (var i = readIndex; readIndex < i + burstDataCount * 8; readIndex += 8) {
                    var unusedSignal = new ProntoSignalWavePair(
                        ushort.Parse(workString.Substring(readIndex, 4), NumberStyles.AllowHexSpecifier),
                        ushort.Parse(workString.Substring(readIndex + 4, 4), NumberStyles.AllowHexSpecifier));
                    prontoSignal.BurstData.Add(unusedSignal);
                }
            }

            if (repeatDataCount > 0) {
                prontoSignal.RepeatData = new ProntoSignalData();
                for (var i = readIndex; readIndex < i + repeatDataCount * 8; readIndex += 8) {
                    var unusedSignal = new ProntoSignalWavePair(
                        ushort.Parse(workString.Substring(readIndex, 4), NumberStyles.AllowHexSpecifier),
                        ushort.Parse(workString.Substring(readIndex + 4, 4), NumberStyles.AllowHexSpecifier));
                    prontoSignal.RepeatData.Add(unusedSignal);
                }
            }

            return prontoSignal;
        }

        /// <summary>
        /// Uses the tolerant ProntoSignalWavePair.Equals, so a pair within 20% of a listed pair
        /// counts as present.
        /// </summary>
        public static bool ContainsWavePair(this IEnumerable<ProntoSignalWavePair> wavePairList, ProntoSignalWavePair signalWavePairToCheck) {
            return wavePairList.Any(pair => pair.Equals(signalWavePairToCheck));
        }

        /// <summary>
        /// Writes each byte in decimal, with no separator inside a pair and a space after every
        /// second byte; for example, {1, 2, 3} gives 12 3.
        /// </summary>
        public static string PrintProntoFormattedBytes(byte[] byteArray) {
            var sb = new StringBuilder("");
            for (var i = 0; i < byteArray.Length; i++) {
                var b = byteArray[i];

                sb.Append(b);
                if (i % 2 == 1) {
                    sb.Append(" ");
                }
            }

            return sb.ToString();
        }
    }
}
