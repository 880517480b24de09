// Win2D stand-in (renderer not rebuilt): a set of fonts, read through SkiaSharp (the system's
// families, or the families of one font file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;

namespace Microsoft.Graphics.Canvas.Text
{
    public sealed class CanvasFontSet
    {
        private readonly string[] _familyNames;

        private CanvasFontSet(string[] familyNames)
        {
            _familyNames = familyNames;
        }

        /// <summary>
        /// The families of the font file at <paramref name="uri"/> (an ms-appx URI is read from the
        /// application folder).
        /// </summary>
        public CanvasFontSet(Uri uri)
        {
            var path = uri.Scheme == "ms-appx"
                ? Path.Combine(AppContext.BaseDirectory, uri.AbsolutePath.TrimStart('/'))
                : uri.LocalPath;
            using var typeface = File.Exists(path) ? SKTypeface.FromFile(path) : null;
            _familyNames = typeface == null ? Array.Empty<string>() : new[] { typeface.FamilyName };
        }

        public static CanvasFontSet GetSystemFontSet()
        {
            return new CanvasFontSet(SKFontManager.Default.FontFamilies.ToArray());
        }

        public KeyValuePair<string, string>[] GetPropertyValues(CanvasFontPropertyIdentifier propertyIdentifier, string preferredLocaleNames)
        {
            if (propertyIdentifier != CanvasFontPropertyIdentifier.FamilyName)
            {
                return Array.Empty<KeyValuePair<string, string>>();
            }

            return _familyNames.Distinct().Select(name => new KeyValuePair<string, string>(preferredLocaleNames, name)).ToArray();
        }
    }
}
