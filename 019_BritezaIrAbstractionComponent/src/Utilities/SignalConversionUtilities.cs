/*
 * Detects Pronto, HBG and Gewa signal text and converts between Pronto and the HBG byte format.
 * Pronto text is parsed by ProntoSignalUtilities into a ProntoSignal, whose levels are scaled into
 * a fixed 208-byte HBG frame. The reverse path decodes Base64, splits the frame into burst and
 * repeat bytes, rebuilds the wave pairs and scales them back. The detectors return false instead
 * of throwing on bad text. Both directions share the ratio constants, so a round trip lands near
 * the original values.
 */
namespace Briteza.IrAbstractionComponent.Utilities {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using HbgIr;

    internal static class SignalConversionUtilities {
        /// <summary>
        /// Pronto frequency word = HBG frequency byte × 2.0566; for example, Pronto 109 (0x006D)
        /// corresponds to HBG 53.
        /// </summary>
        private const double HbgToProntoFrequencyRatio = 2.0566;
        /// <summary>
        /// Pronto level = HBG level × 0.618, so encoding divides by 0.618: Pronto 50 becomes 81.
        /// </summary>
        private const double HbgToProntoSignalLevelRatio = 0.618;
        /// <summary>
        /// Encoded levels of 128 or above take two bytes.
        /// </summary>
        private const byte HbgLargeValueIndicator = 128;
        /// <summary>
        /// This value is added to the burst and repeat byte counts in HBG header bytes 2 and 3, so
        /// a header byte of 36 means the section is empty.
        /// </summary>
        private const byte HbgBaseByteCountValue = 36;

        public static bool IsProntoFormat(string signal) {
            try {
                // Only spaces are removed; tabs or line breaks make the hex check fail. A null
                // signal throws inside the try block and yields false.
                var workString = signal.Replace(" ", "");

                if (workString.Length < 16) {
                    return false;
                }

                if (!workString.Substring(0, 4).Equals("0000")) {
                    return false;
                }

                var charCheck = workString.Any(c => {
                    if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'))) {
                        return true;
                    }
                    return false;
                });
                if (charCheck) {
                    return false;
                }

                var burstDataCount = ushort.Parse(workString.Substring(8, 4), NumberStyles.AllowHexSpecifier);
                var repeatDataCount = ushort.Parse(workString.Substring(12, 4), NumberStyles.AllowHexSpecifier);
                var wavePairCount = burstDataCount + repeatDataCount;
                var signalString = workString.Substring(16);

                // After the 16-character header, the rest must be whole 8-character pairs matching
                // burst plus repeat counts; counts 0001 and 0001 need exactly 16 more characters.
                if ((signalString.Length % 8 != 0) || (signalString.Length / 8 != wavePairCount)) {
                    return false;
                }

                return true;
            } catch (Exception) {
                return false;
            }
        }

        public static bool IsHbgFormat(string signal) {
            try {
                var workString = signal.Replace(" ", "");

                // Strings starting with 0000 are left to the Pronto check, so no text is taken as
                // both Pronto and HBG. A string shorter than four characters throws here and
                // yields false.
                if (workString.Substring(0, 4).Equals("0000")) {
                    return false;
                }

                // Padded Base64 text is always a multiple of 4 characters long.
                if (workString.Length % 4 != 0) {
                    return false;
                }

                var bytes = Base64Converter.DecodeBytes(workString);

                if (bytes == null) {
                    return false;
                }

                // 208 is the size ProntoSignalToHbgBytes produces, and 7 is the smallest frame
                // HbgBytesToProntoSignal accepts.
                if (bytes.Length < 7 || bytes.Length > 208) {
                    return false;
                }

                // Rejects a zero level count or a zero frequency byte.
                if (bytes[0] == 0 || bytes[1] == 0) {
                    return false;
                }

                return true;
            } catch (Exception) {
                return false;
            }
        }

        public static bool IsGewaFormat(string signal) {
            // Unlike the other detectors there is no try block, so a null signal throws
            // NullReferenceException here.
            var workString = signal.Replace(" ", "");

            if (workString.Length != 202) {
                return false;
            }

            // ensure not Pronto
            if (workString[0] == 0) {
                return false;
            }

            // ensure no repeat length
            if (workString[10] != '0' || workString[11] != '0') {
                return false;
            }

            return true;
        }

        public static byte[] FromProntoSignalStringToHbgBytes(string prontoSignal) {
            // Parse errors propagate as SignalFormatException or FormatException.
            var prontoSignalObj = ProntoSignalUtilities.ParseProntoString(prontoSignal);

            return ProntoSignalToHbgBytes(prontoSignalObj);
        }

        public static string ToProntoSignalStringFromBase64HbgString(string base64HbgSignalString) {
            // Invalid Base64 makes Convert.FromBase64String throw FormatException, which is not
            // caught here.
            return ToProntoSignalStringFromHbgBytes(Base64Converter.DecodeBytes(base64HbgSignalString));
        }

        public static string ToProntoSignalStringFromHbgBytes(byte[] hbgBytes) {
            var hbgSignal = HbgBytesToProntoSignal(hbgBytes);

            return hbgSignal.ToString();
        }

        /// <summary>
        /// Output layout: byte 0 is the level count, byte 1 the frequency, and bytes 2 and 3 the
        /// burst and repeat byte counts plus 36. Bytes 4 to 205 hold the encoded levels, byte 206
        /// is zero and byte 207 is the checksum, 208 bytes in all. Levels that would pass byte 205
        /// are dropped, because AddProntoWavePairToHbgBytes stops at 206 bytes.
        /// </summary>
        private static byte[] ProntoSignalToHbgBytes(ProntoSignal prontoSignal) {
            // Four placeholder header bytes are filled in once the data is known.
            var hbgBytes = new List<byte> { 0, 0, 0, 0 };
            var burstByteCount = 0;
            var repeatByteCount = 0;

            // build burst list
            if (prontoSignal.BurstDataCount > 0) {
                foreach (var wavePair in prontoSignal.BurstData) {
                    AddProntoWavePairToHbgBytes(ref hbgBytes, wavePair);
                }

                // Counts encoded bytes, not pairs: a level of 128 or more takes two bytes.
                burstByteCount = hbgBytes.Count - 4;
            }

            // build repeat list
            if (prontoSignal.RepeatDataCount > 0) {
                foreach (var wavePair in prontoSignal.RepeatData) {
                    AddProntoWavePairToHbgBytes(ref hbgBytes, wavePair);
                }

                repeatByteCount = hbgBytes.Count - burstByteCount - 4;

                if (prontoSignal.BurstDataCount > 0) {
                    // One extra byte is counted when burst data precedes the repeat data, and
                    // HbgBytesToProntoSignal subtracts it again.
                    repeatByteCount++;
                }

                var index = 0;

                // The repeat pairs are cycled from the start until the data area is full; repeat
                // pairs A B give A B A B and so on up to byte 205.
                while (hbgBytes.Count < 206) {
                    var wavePair = prontoSignal.RepeatData[index];
                    AddProntoWavePairToHbgBytes(ref hbgBytes, wavePair);

                    index++;
                    if (index > prontoSignal.RepeatDataCount - 1) {
                        index = 0;
                    }
                }
            }

            // Without repeat data, the rest is filled with zero levels of one byte each. For
            // example, frequency 109 with burst (100, 50) gives 80 A2 51 plus 199 zero bytes. Byte
            // 0 then becomes 201 levels, and the header reads 201 53 39 36.
            if (hbgBytes.Count < 206) {
                while (hbgBytes.Count < 206) {
                    AddProntoWavePairToHbgBytes(ref hbgBytes, new ProntoSignalWavePair(0, 0));
                }
            }

            // counting is a second pass
            hbgBytes[0] = Convert.ToByte(CountHbgDataBytes(hbgBytes.GetRange(4, hbgBytes.Count - 4)));

            // Convert.ToByte rounds to the nearest value and throws OverflowException when the
            // scaled frequency exceeds a byte.
            hbgBytes[1] = Convert.ToByte(prontoSignal.Frequency / HbgToProntoFrequencyRatio);
            hbgBytes[2] = (byte)(Convert.ToByte(burstByteCount) + HbgBaseByteCountValue);
            hbgBytes[3] = (byte)(Convert.ToByte(repeatByteCount) + HbgBaseByteCountValue);
            // Byte 206 is zero, and the checksum appended after it is the sum of these 207 bytes
            // modulo 256.
            hbgBytes.Add(0);

            // do hbg checksum
            hbgBytes.Add(HbgCheckSumCreator.CreateCheckSum(hbgBytes.ToArray()));

            return hbgBytes.ToArray();
        }

        private static ProntoSignal HbgBytesToProntoSignal(byte[] hbgBytes) {
            var prontoSignal = new ProntoSignal();

            var worklist = new List<byte>(hbgBytes);
            if (worklist.Count > 208) {
                throw new Exceptions.SignalFormatException("Attempting to convert HBG signal of too many bytes.");
            }

            if (worklist.Count < 7) {
                throw new Exceptions.SignalFormatException("Attempting to convert HBG signal of too few bytes.");
            }

            // step 1 - frequency
            var frequency = Convert.ToUInt16(Convert.ToDouble(worklist[1]) * HbgToProntoFrequencyRatio);
            // The result is rounded to the nearest unit, so HBG 53 gives Pronto 109.
            prontoSignal.Frequency = frequency;

            // step 2 - up counts (burst then repeat)
            var burstCount = Convert.ToInt32(worklist[2] - HbgBaseByteCountValue);
            var repeatCount = Convert.ToInt32(worklist[3] - HbgBaseByteCountValue);

            // A header byte under 36 gives a negative count, and that section is skipped. Counts
            // that run past the end of the bytes make GetRange throw.
            var workIndex = 4;
            if (burstCount > 0) {
                // Removes the extra byte the encoder counts into the repeat section when burst
                // data is present.
                repeatCount--;

                // For example, header 201 53 39 36 followed by 80 A2 51 gives burst bytes 80 A2
                // 51, which decode to the HBG pair (162, 81).
                var burstData = worklist.GetRange(workIndex, burstCount);

                while (GetNextWavePair(ref burstData, out var nextSignalWavePair)) {
                    prontoSignal.BurstData.Add(nextSignalWavePair);
                }
                workIndex += burstCount;
            }

            if (repeatCount > 0) {
                // Only the repeat bytes named in the header are read; any cycled copies after them
                // are ignored.
                var repeatData = worklist.GetRange(workIndex, repeatCount);
                while (GetNextWavePair(ref repeatData, out var nextSignalWavePair)) {
                    prontoSignal.RepeatData.Add(nextSignalWavePair);
                }
            }

            // step 3 - convert wave pairs
            prontoSignal.BurstData = ConvertHbgToProntoSignalData(prontoSignal.BurstData);
            // Burst and repeat levels are scaled the same way, so (162, 81) becomes (100, 50).
            prontoSignal.RepeatData = ConvertHbgToProntoSignalData(prontoSignal.RepeatData);

            // step 4 - check for error
            if (prontoSignal.BurstDataCount == 0 && prontoSignal.RepeatDataCount == 0) {
                throw new Exceptions.SignalFormatException(
                    "Attempting to convert HBG signal to Pronto resulted in an empty Pronto signal. This means the HBG signal had data, but it was likely missing count information.");
            }
            return prontoSignal;
        }

        private static ProntoSignal GewaBytesToProntoSignal(byte[] gewaBytes) {
            var worklist = new List<byte>(gewaBytes);
            // Needs exactly 202 bytes; the Pronto frequency is the first byte plus 2.
            if (worklist.Count != 202) {
                throw new Exceptions.SignalFormatException("Attempting to convert Gewa signal with incorrect byte count.");
            }

            var prontoSignal = new ProntoSignal();
            prontoSignal.Frequency = (ushort)(worklist[0] + 2);

            var workArray = new ushort[16];
            workArray[0] = (ushort)((worklist[1] << 8) + (worklist[2]));

            var wordCounter = 1;
            for (var byteCounter = 6; byteCounter < 6 + 28; byteCounter += 2) {
                workArray[wordCounter++] = (ushort)((worklist[byteCounter] << 8) + (worklist[byteCounter+1]));
            }

            return prontoSignal;
        }

        /// <summary>
        /// Scales each level to HBG units. A level of 128 or more is appended as two big-endian bytes
        /// with 0x8000 set, any other as one byte. E.g. Pronto 100 gives 162, written as 0x80 0xA2.
        /// The 204/205 guards never let the list grow past 206 bytes.
        /// </summary>
        private static void AddProntoWavePairToHbgBytes(ref List<byte> hbgByteList, ProntoSignalWavePair signalWavePair) {
            // Convert.ToUInt16 rounds, and it throws OverflowException for a Pronto level above
            // 40,500, whose scaled value no longer fits in 16 bits.
            var high = Convert.ToUInt16(Convert.ToDouble(signalWavePair.High) / HbgToProntoSignalLevelRatio);
            // At 205 bytes there is room for only one byte, so a large level takes the else branch
            // and only its low 8 bits are kept.
            if (high >= HbgLargeValueIndicator && hbgByteList.Count <= 204) {
                high += 0x8000;
                hbgByteList.AddRange(high.ToByteArray());
            } else if (hbgByteList.Count <= 205) {
                hbgByteList.Add((byte)high);
            }

            var low = Convert.ToUInt16(Convert.ToDouble(signalWavePair.Low) / HbgToProntoSignalLevelRatio);
            if (low >= HbgLargeValueIndicator && hbgByteList.Count <= 204) {
                low += 0x8000;
                hbgByteList.AddRange(low.ToByteArray());
            } else if (hbgByteList.Count <= 205) {
                hbgByteList.Add((byte)low);
            }
        }

        private static ProntoSignalData ConvertHbgToProntoSignalData(ProntoSignalData hbgSignalData) {
            var data = new ProntoSignalData();

            // Null or empty input gives a new empty list, so this method never returns null.
            if (hbgSignalData == null || hbgSignalData.Count <= 0) {
                return data;
            }

            foreach (var wavePair in hbgSignalData) {
                var high = Convert.ToUInt16(Convert.ToDouble(wavePair.High) * HbgToProntoSignalLevelRatio);
                var low = Convert.ToUInt16(Convert.ToDouble(wavePair.Low) * HbgToProntoSignalLevelRatio);

                data.Add(new ProntoSignalWavePair(high, low));
            }

            return data;
        }

        /// <summary>
        /// Takes one wave pair off the front of the byte list, removes the bytes it used and
        /// returns false only when the list is empty. The ref parameter lets callers loop until the
        /// list is drained.
        /// </summary>
        private static bool GetNextWavePair(ref List<byte> data, out ProntoSignalWavePair nextSignalWavePair) {
            nextSignalWavePair = new ProntoSignalWavePair(0, 0);

            // No data = No Pair
            if (data.Count <= 0) {
                return false;
            }

            // Only one data point = Silence
            if (data.Count < 2) {
                nextSignalWavePair = new ProntoSignalWavePair(data[0], 0);
                data.Clear();
                return true;
            }

            var readHead = 0;

            ushort high;
            if (IsHbgTwoByteMarker(data[readHead])) {
                // With only a marker byte and one more byte left, the two raw bytes become high
                // and low unchanged, marker bit included, rather than one two-byte level.
                if (data.Count == 2) {
                    nextSignalWavePair = new ProntoSignalWavePair(data[readHead], data[readHead + 1]);
                    data.Clear();

                    return true;
                }
                // For example, 80 A2 gives 162.
                high = GetHbgTwoByteMarker(data[readHead], data[readHead + 1]);
                readHead += 2;
            } else {
                high = data[readHead];
                readHead++;
            }

            ushort low;
            if (IsHbgTwoByteMarker(data[readHead])) {
                // Check for message end during multibyte low
                if (data.Count - readHead < 2) {
                    // The lone marker byte is kept raw as the low level.
                    nextSignalWavePair = new ProntoSignalWavePair(high, data[readHead]);
                    data.Clear();

                    return true;
                }
                low = GetHbgTwoByteMarker(data[readHead], data[readHead + 1]);
                readHead += 2;
            } else {
                low = data[readHead];
                readHead++;
            }

            nextSignalWavePair = new ProntoSignalWavePair(high, low);
            // Removes only the bytes read, between 2 and 4 of them.
            data.RemoveRange(0, readHead);

            return true;
        }

        /// <summary>
        /// Counts encoded levels, skipping the second byte of each level whose first byte has bit 7
        /// set; for example, 80 A2 51 00 gives 3.
        /// </summary>
        private static int CountHbgDataBytes(IReadOnlyList<byte> hbgDataBytes) {
            var count = 0;
            for (var i = 0; i < hbgDataBytes.Count; i++) {
                if (IsHbgTwoByteMarker(hbgDataBytes[i])) {
                    i++;
                }

                count++;
            }

            return count;
        }

        private static bool IsHbgTwoByteMarker(byte data) {
            var isHbgDoublet = (data & 0x80) == 0x80;

            return isHbgDoublet;
        }

        /// <summary>
        /// With the indicator stripped, 80 A2 gives 162; without stripping, it gives 0x80A2.
        /// </summary>
        private static ushort GetHbgTwoByteMarker(byte byte1, byte byte2, bool stripIndicator = true) {
            if (!stripIndicator) {
                return (ushort)((byte1 << 8) | (byte2));
            }
            return (ushort)((byte1 - 0x80) << 8 | byte2);
        }
    }
}
