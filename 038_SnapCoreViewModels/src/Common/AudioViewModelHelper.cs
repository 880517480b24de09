/*
 * Turns audio into rectangles for a waveform display, either one live bar from a single peak value
 * or a full row of bars read from a recording's WAV stream. Both bar builders scale a peak value
 * by the height left after the top and bottom insets, raise any height under 1 to 1, and centre
 * the bar vertically. The two GetNormalizedPlotPoint overloads supply that peak, one from raw
 * 16-bit PCM bytes and one from float samples.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Common
{
    public sealed class AudioViewModelHelper
    {
        /// <summary>
        /// Reads only 16-bit data; for any other bit depth it logs an error and returns 0. It steps
        /// one whole frame at a time (channels × 2 bytes) and reads the first sample of each frame.
        /// The result is the largest |sample / -32768|, so -32768 gives 1.0 and 16384 gives 0.5.
        /// </summary>
        public static float GetNormalizedPlotPoint(byte[] samples, AudioFormatInfo formatInfo)
        {
            var logger = CoreIoc.Provider.Resolve<ILogger<AudioViewModelHelper>>();

            if (formatInfo.BitsPerSample != 16)
            {
                logger.LogError("Recording visualization is not implemented for non-16bit audio data");
                return 0;
            }

            var plotPoint = 0f;

            // Stopping at Length - 1 keeps ToInt16 from reading past the end when the byte count
            // is odd.
            for (var i = 0; i < samples.Length - 1; i += formatInfo.Channels * (formatInfo.BitsPerSample / 8))
            {
                var sampleMagnitude = Math.Abs(BitConverter.ToInt16(samples, i) / (float) short.MinValue);
                if (sampleMagnitude > plotPoint)
                {
                    plotPoint = sampleMagnitude;
                }
            }

            return plotPoint;
        }

        /// <summary>
        /// Places one bar at the right edge of the area. For example, height 100, inset 10 and peak
        /// 0.5 give a usable height of 80, a bar height of 40 and a bar y of 30. A width of zero or
        /// less gives an empty rectangle.
        /// </summary>
        public static BritezaRect GetPlotRectForNewSample(BritezaSize availableSize, float barWidth, float topBottomInset, float plotPoint)
        {
            var usableHeight = availableSize.Height - topBottomInset * 2;

            if (availableSize.Width <= 0)
            {
                return BritezaRect.Empty;
            }

            var barX = availableSize.Width - barWidth;
            var barWidthParam = barWidth;
            var barHeight = usableHeight * plotPoint;

            if (barHeight < 1)
            {
                barHeight = 1;
            }

            var barY = (availableSize.Height - barHeight) * 0.5f;

            return new BritezaRect(barX, barY, barWidthParam, barHeight);
        }

        /// <summary>
        /// Returns an empty array for a missing file, a frame size of zero, or an area or bar pitch
        /// narrower than 1. Otherwise bars are laid out left to right from x = 0; for example,
        /// width 100 with bar 3 and spacing 2 gives floor(100 / 5) = 20 bars.
        /// </summary>
        public static async Task<BritezaRect[]> GetPlotRectsForRecordingAsync(IAudioFile audioFile, BritezaSize availableSize, float barWidth, float barSpacing, float topBottomInset)
        {
            if (audioFile == null || await audioFile.GetBytesPerFrameAsync() == 0)
            {
                return Array.Empty<BritezaRect>();
            }

            if (availableSize.Width < 1 || barWidth + barSpacing < 1)
            {
                return Array.Empty<BritezaRect>();
            }

            // Get total number of plot points that can fit within the available width
            var totalBars = (int) Math.Floor(availableSize.Width / (barWidth + barSpacing));
            if (totalBars == 0)
            {
                return Array.Empty<BritezaRect>();
            }

            var bars = new BritezaRect[totalBars];

            // Get number of frames in the wav file
            var wavByteCount = await audioFile.GetWavByteCountAsync();
            var bytesPerFrame = await audioFile.GetBytesPerFrameAsync();
            // Integer division spreads whole frames evenly; for example, 44100 frames over 20 bars
            // give 2205 frames per bar, and any leftover frames are not plotted.
            var framesPerBar = (int) (wavByteCount / bytesPerFrame) / totalBars;
            var bytesPerBar = framesPerBar * bytesPerFrame;

            var bytesForCurrentBar = new byte[bytesPerBar];
            using (var wavStream = await audioFile.GetWavStreamAsync())
            {
                // Calculate the y position and height for each bar
                var usableHeight = availableSize.Height - topBottomInset * 2;

                var totalBytesReadFromStream = 0;
                var barX = 0f;

                for (var barIndex = 0; barIndex < totalBars; barIndex++)
                {
                    // When a read returns no bytes, the loop stops and the bars not yet filled
                    // keep their default value.
                    if (wavStream.Read(bytesForCurrentBar, totalBytesReadFromStream, bytesPerBar) == 0)
                    {
                        CoreIoc.Provider.Resolve<ILogger<AudioViewModelHelper>>().LogError($"Audio stream read error at byte {totalBytesReadFromStream}");
                        break;
                    }

                    var bytesForCurrentBarLocal = bytesForCurrentBar;
                    var plotPoint = GetNormalizedPlotPoint(bytesForCurrentBarLocal, await audioFile.GetAudioFormatInfoAsync());

                    var barHeight = usableHeight * plotPoint;
                    if (barHeight < 1)
                    {
                        barHeight = 1;
                    }

                    var barY = (availableSize.Height - barHeight) * 0.5f;

                    bars[barIndex] = new BritezaRect(barX, barY, barWidth, barHeight);

                    barX += barWidth + barSpacing;
                }
            }

            return bars;
        }

        /// <summary>
        /// Returns the largest absolute value in the list, or 0 when the list is empty.
        /// </summary>
        public static float GetNormalizedPlotPoint(IReadOnlyList<float> samples)
        {
            if (samples.Count == 0)
            {
                return 0;
            }

            var maxVal = Math.Abs(samples[0]);

            for (var i = 1; i < samples.Count; i++)
            {
                var val = Math.Abs(samples[i]);
                if (val > maxVal)
                {
                    maxVal = val;
                }
            }

            return maxVal;
        }
    }
}
