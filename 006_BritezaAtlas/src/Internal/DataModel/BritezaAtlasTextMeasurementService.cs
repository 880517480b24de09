/*
 * Measures text through the renderer and finds where to break a line so that it fits a maximum
 * width. Both split methods repeatedly call MeasureText on prefixes, which share a cache, so the
 * same prefix is measured by the renderer only once while it stays cached.
 */
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Types;

namespace Briteza.Atlas.Internal.DataModel
{
    internal class BritezaAtlasTextMeasurementService : ITextMeasurementService
    {
        private static readonly char[] Whitespace = { ' ', '\t' };
        private readonly IBritezaAtlasRenderer _renderer;
        /// <summary>
        /// Holds up to 1000 measurements, keyed by the request of text and font.
        /// </summary>
        private readonly LruCache<TextMeasureRequest, TextMeasurement> _cache = new LruCache<TextMeasureRequest, TextMeasurement>(1000);

        public BritezaAtlasTextMeasurementService(IBritezaAtlasRenderer renderer)
        {
            _renderer = renderer;
        }

        public int SplitAt(TextSplitRequest splitRequest)
        {
            string text = splitRequest?.Text;
            if (text == null)
            {
                return -1;
            }

            // Begins at the last space or tab; the returned index is that whitespace character,
            // kept at the end of the first part.
            int splitIndex = text.LastIndexOfAny(Whitespace);
            if (splitIndex < 0) // no white space
            {
                return -1;
            }

            // A text of a single whitespace character has no prefix worth measuring.
            if (splitIndex == 0 && text.Length == 1) // one space at beginning no point checking width
            {
                return -1;
            }

            AtomFont britezaFont = splitRequest.Font;
            while (splitIndex > 0)
            {
                // A negative MaxWidth skips measuring and returns the last whitespace position.
                if (splitRequest.MaxWidth < 0)
                {
                    break;
                }

                string testText = text.Substring(0, splitIndex + 1);
                float width = MeasureText(new TextMeasureRequest(testText, britezaFont)).Width;
                if (width <= splitRequest.MaxWidth) // Text fits within width limit
                {
                    break;
                }

                // Steps back to the previous whitespace. For "ab cd ef", the index goes 5 then 2.
                // If the prefix "ab " still does not fit, the result is -1.
                splitIndex = text.LastIndexOfAny(Whitespace, splitIndex - 1);
            }
            return splitIndex;
        }

        public int SplitAtExact(TextSplitRequest splitRequest)
        {
            string text = splitRequest?.Text;
            if (text == null)
            {
                return -1;
            }

            // Splitting on any character: for "abc", "abc" then "ab" are tried. Index 0 is never
            // measured, so 0 is returned when nothing longer fits. Empty text returns -1.
            int splitIndex = text.Length - 1;
            for (; splitIndex > 0; splitIndex--)
            {
                string testText = text.Substring(0, splitIndex + 1);
                float width = MeasureText(new TextMeasureRequest(testText, splitRequest.Font)).Width;
                if (width <= splitRequest.MaxWidth) // Text fits within width limit
                {
                    break;
                }
            }
            return splitIndex;
        }

        public TextMeasurement MeasureText(TextMeasureRequest measureRequest)
        {
            if (_renderer == null)
            {
                // With no renderer, zeros are returned and nothing is cached.
                return new TextMeasurement(0, 0, 0, 0);
            }

            if (_cache.TryGetValue(measureRequest, out TextMeasurement textMeasurement))
            {
                return textMeasurement;
            }

            BritezaAtlasTextMeasurement britezaTextMeasurement = _renderer.MeasureText(measureRequest.Text, measureRequest.Font);
            textMeasurement = new TextMeasurement(britezaTextMeasurement.Height, britezaTextMeasurement.Width, britezaTextMeasurement.Ascent, britezaTextMeasurement.Descent);
            // Only renderer results are stored; the renderer's fields are mapped in the order
            // height, width, ascent, descent.
            _cache.Add(measureRequest, textMeasurement);
            return textMeasurement;
        }
    }
}
