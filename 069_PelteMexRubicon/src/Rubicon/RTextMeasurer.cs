/*
 * Request and result shapes for text measuring and splitting. Both request types build a new
 * AtomFont instance from the font passed in and keep that one rather than the caller's object.
 * TextMeasureRequest has value equality over text and font, so two requests for the same text and
 * font compare equal and can serve as the same dictionary key. TextMeasurement holds the four
 * measured values.
 */
using System;
using System.Collections.Generic;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.Animation;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.RubiconImpl;

namespace PelteMex.Rubicon.Rubicon
{
    public class TextSplitRequest
    {
        public string Text { get; }
        public AtomFont Font { get; }
        public float MaxWidth { get; }

        public TextSplitRequest(string text, AtomFont font, float maxWidth)
        {
            Text = text;
            Font = new AtomFont(font);
            MaxWidth = maxWidth;
        }
    }

    public class TextMeasureRequest : IEquatable<TextMeasureRequest>
    {
        public string Text { get; }
        public AtomFont Font { get; }

        public TextMeasureRequest(string text, AtomFont font)
        {
            Text = text;
            Font = new AtomFont(font);
        }

        public override bool Equals(object obj) => Equals(obj as TextMeasureRequest);

        /// <summary>
        /// Text uses string ==, so two null texts count as equal. Fonts go through
        /// EqualityComparer&lt;AtomFont&gt;.Default, which calls AtomFont's Equals.
        /// </summary>
        public bool Equals(TextMeasureRequest other) => other != null &&
                                                        (Text == other.Text) &&
                                                        EqualityComparer<AtomFont>.Default.Equals(Font, other.Font);

        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares, so equal requests hash alike. The
            // products may overflow int and wrap in the default unchecked context.
            var hashCode = -235153218;
            // A null Text hashes as 0 through the default comparer instead of throwing.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Text);
            hashCode = hashCode * -1521134295 + EqualityComparer<AtomFont>.Default.GetHashCode(Font);
            return hashCode;
        }

        public override string ToString()
        {
            // Puts the font's string form first, then a comma and space, then the text.
            return $"{Font}, {Text}";
        }
    }

    /// <summary>
    /// This class is used by JavaScript so it should remain simple.
    /// </summary>
    public class TextMeasurement
    {
        /// <summary>
        /// Leaves all four values at zero, for callers that fill the properties afterwards.
        /// </summary>
        public TextMeasurement() {}

        public TextMeasurement(float height, float width, float ascent, float descent)
        {
            Height = height;
            Width = width;
            Ascent = ascent;
            Descent = descent;
        }

        public float Height { get; set; }
        public float Width { get; set; }
        public float Ascent { get; set; }
        public float Descent { get; set; }
    }
}
