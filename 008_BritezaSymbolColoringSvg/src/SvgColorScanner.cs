/*
 * Finds and rewrites colors in SVG markup read as UTF-8 text. Three scanners locate '#' hex
 * values, rgb() functions and names between ':' and ';'. Each returns SvgColorRecord values that
 * carry the color plus the character position and length of its text. FindColors joins the three
 * scans in hex, rgb, named order and applies uniqueness within each scan only, so one color can be
 * listed once per kind. ReplaceColors runs the same scans unfiltered in that order, and each pass
 * overwrites matched text in the previous pass's output with six-digit hex.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring.Svg
{
    internal static class SvgColorScanner
    {
        #region Nested type
        
        private enum ProcessColorType
        {
            Hex,
            Rgb,
            Named
        }

        #endregion
        
        #region Static members

        public static IReadOnlyList<ISymbolColorData> FindColors(byte[] symbolData, bool unique)
        {
            // Our input is SVG markup. That's all text. 
            var svgText = Encoding.UTF8.GetString(symbolData);

            var colors = new List<ISymbolColorData>();
            
            colors.AddRange(FindHexColors(svgText, unique));
            colors.AddRange(FindRgbColors(svgText, unique));
            colors.AddRange(FindNamedColors(svgText, unique));
            
            return colors;
        }

        public static byte[] ReplaceColors(byte[] symbolData, IReadOnlyDictionary<SymbolColor, SymbolColor> replacementColors)
        {
            // First, look for hex color tags
            var svgText = Encoding.UTF8.GetString(symbolData);

            // Each pass rescans the text left by the one before. Every replacement is written as
            // hex, so text rewritten by the rgb and named passes is never seen by the hex pass.
            svgText = ReplaceColors(svgText, ProcessColorType.Hex, replacementColors);
            svgText = ReplaceColors(svgText, ProcessColorType.Rgb, replacementColors);
            svgText = ReplaceColors(svgText, ProcessColorType.Named, replacementColors);
            
            return Encoding.UTF8.GetBytes(svgText);
        }


        private static IEnumerable<ISymbolColorData> ProcessHexColors(string svgData, bool uniqueColors)
        {
            // Only the first three characters are read, so "f80" becomes "ff8800". In the
            // six-character branch the trailing three characters of the substring are ignored.
            string ExpandHexShortColorForm(string shortHex)
            {
                return $"{shortHex[0]}{shortHex[0]}{shortHex[1]}{shortHex[1]}{shortHex[2]}{shortHex[2]}";
            }
            
            var found = new List<ISymbolColorData>();
            var foundColors = new HashSet<SymbolColor>();

            var pos = 0;
            // Moves one character at a time. pos is not advanced past a recognized value, but its
            // digits are not '#', so later iterations step over them.
            while (pos < svgData.Length)
            {
                // Look for the hash tag
                if (svgData[pos] != '#')
                {
                    ++pos;
                    continue;
                }

                // found a hash tag, now look for the following 6-hex digit value
                ++pos;

                // Needs six characters after the '#'. For "fill:#FF8800" the '#' is at 5, pos
                // becomes 6 and "FF8800" is parsed.
                if (svgData.Length >= pos + 6)
                {
                    var hex = svgData.Substring(pos, 6);
                    var value = SymbolColor.FromHexString(hex);
                    if (value != null)
                    {
                        // foundColors is shared by the six-digit and three-digit branches, and
                        // with uniqueness on, only the first occurrence of a value is kept.
                        if (!uniqueColors || !foundColors.Contains(value.Value))
                        {
                            foundColors.Add(value.Value);
                            // pos - 1 is the '#' index and 7 spans '#' plus six digits, so
                            // replacement also removes the '#'.
                            found.Add(new SvgColorRecord(value.Value, SvgColorType.Hex6Digit, pos - 1, 7));
                        }
                    }
                    else
                    {
                        // They might've used short-hand form (3-digit)
                        hex = ExpandHexShortColorForm(hex);
                        // For "#f80;x" the six characters "f80;x…" give null, and the retry parses
                        // "ff8800" and records a span of 4.
                        value = SymbolColor.FromHexString(hex);
                        if (value != null)
                        {
                            if (!uniqueColors || !foundColors.Contains(value.Value))
                            {
                                foundColors.Add(value.Value);
                                found.Add(new SvgColorRecord(value.Value, SvgColorType.Hex3Digit, pos - 1, 4));
                            }
                        }
                    }
                }
                else if (svgData.Length >= pos + 3)
                {
                    // possibly short-hand form or an error in the data
                    var value = SymbolColor.FromHexString(ExpandHexShortColorForm(svgData.Substring(pos, 3)));
                    // Fewer than six but at least three characters remain, so only the short form
                    // is tried. With fewer than three left, nothing is recorded.
                    if (value != null)
                    {
                        if (!uniqueColors || !foundColors.Contains(value.Value))
                        {
                            foundColors.Add(value.Value);
                            found.Add(new SvgColorRecord(value.Value, SvgColorType.Hex3Digit, pos - 1, 4));
                        }
                    }
                }
            }

            // Records are in ascending position order, which the offset tracking in ReplaceColors
            // depends on.
            return found;
        }

        private static IEnumerable<ISymbolColorData> ProcessRgbColors(string svgData, bool uniqueColors)
        {
            var found = new List<ISymbolColorData>();

            // The lazy pattern stops at the first ')' and matches lowercase "rgb(" only.
            var matches = Regex.Matches(svgData, @"rgb\((?<value>.+?)\)");
            foreach (Match match in matches)
            {
                // The whole match is stripped to its arguments, and anything other than exactly
                // three comma-separated parts is skipped.
                var vals = match.Value.Replace("rgb(", string.Empty).Replace(")", string.Empty).Split(',');
                if (vals.Length != 3) continue;

                // Is this in value form or percent form?
                if (uint.TryParse(vals[0].Trim(), out var redVal) &&
                    uint.TryParse(vals[1].Trim(), out var greenVal) &&
                    uint.TryParse(vals[2].Trim(), out var blueVal))
                {
                    var symbolColor = new SymbolColor((byte)redVal, (byte)greenVal, (byte)blueVal);
                    // Uniqueness here is a linear search of the records already found.
                    if (!uniqueColors || !found.Any(cr => cr.Color.Equals(symbolColor)))
                    {
                        // The span covers the whole "rgb(...)" text, so a replacement swaps the
                        // entire function for hex.
                        found.Add(new SvgColorRecord(symbolColor, SvgColorType.RgbValues, match.Index,
                            match.Value.Length));
                    }
                }
                else if (vals.All(sv => sv.Contains('%')))
                {
                    // Every part must contain '%', so mixed forms such as "50%, 10, 20" are
                    // skipped. After '%' is removed, only whole numbers parse.
                    vals = vals.Select(sv => sv.Replace("%", string.Empty).Trim()).ToArray();
                    // Scaling with +0.5 before the byte cast rounds: 50% gives 127.5 + 0.5 = 128,
                    // and 100% gives 255.5, truncated to 255.
                    if (uint.TryParse(vals[0], out var redPct) &&
                        uint.TryParse(vals[1], out var greenPct) &&
                        uint.TryParse(vals[2], out var bluePct))
                    {
                        // Convert from percent values to normal values
                        var symbolColor = new SymbolColor((byte) ((float) redPct / 100.0f * 255.0f + 0.5f),
                                                          (byte) ((float) greenPct / 100.0f * 255.0f + 0.5f),
                                                          (byte) ((float) bluePct / 100.0f * 255.0f + 0.5f));
                        if (!uniqueColors || !found.Any(cr => cr.Color.Equals(symbolColor)))
                        {
                            found.Add(new SvgColorRecord(symbolColor, SvgColorType.RgbPercentages, match.Index,
                                match.Value.Length));
                        }
                    }
                }
            }

            return found;
        }
        
        private static IEnumerable<ISymbolColorData> ProcessNamedColors(string svgData, bool uniqueColors)
        {
            var found = new List<ISymbolColorData>();

            // Find pairs of delimiters ':' and ';' and look inside those for color names
            var matches = Regex.Matches(svgData, @"\:(?<value>.+?)\;");
            // Each match runs from a ':' lazily to the next ';', as in style text like
            // "fill:red;".
            foreach (Match match in matches)
            {
                // Is what's in the delimiters a standard color name?
                var foundValue = Color.FromName(match.Value.Substring(1, match.Value.Length - 2));
                // The text between the delimiters goes to Color.FromName untrimmed. An
                // unrecognized name yields zero alpha and is skipped, and so does a known name
                // with zero alpha such as Transparent.
                if (foundValue.A != 0)
                {
                    var symbolColor = new SymbolColor(foundValue.R, foundValue.G, foundValue.B);
                    if (!uniqueColors || !found.Any(cr => cr.Color.Equals(symbolColor)))
                    {
                        // The span covers only the name and leaves the delimiters in place. In
                        // "fill:red;" the match ":red;" is at 4, so the record has position 5 and
                        // length 3.
                        found.Add(new SvgColorRecord(symbolColor, SvgColorType.Named, match.Index + 1,
                            (match.Value.Length - 2)));
                    }
                }
            }
            
            return found;
        }
        
        #region scanning

        /// <summary>
        /// These pass the caller's uniqueness flag through. Replacement calls the Process methods
        /// directly with uniqueness off so that every occurrence is rewritten.
        /// </summary>
        private static IEnumerable<ISymbolColorData> FindHexColors(string svgData, bool unique)
        {
            return ProcessHexColors(svgData, uniqueColors: unique);
        }

        private static IEnumerable<ISymbolColorData> FindRgbColors(string svgData, bool unique)
        {
            return ProcessRgbColors(svgData, uniqueColors: unique);
	    }

        private static IEnumerable<ISymbolColorData> FindNamedColors(string svgData, bool unique)
        {
            return ProcessNamedColors(svgData, uniqueColors: unique);
        }

	    #endregion
        
        /// Processes the SVG file contents looking replacing the colors of interest
        #region replacement

        private static string ReplaceColors(string originalSvgData, ProcessColorType colorType,
                                               IReadOnlyDictionary<SymbolColor, SymbolColor> replacementColors)
        {
            var updatedSvgData = string.Copy(originalSvgData);

            // Scanning happens once, on the text as it stands at the start of the pass. The
            // Process methods return finished lists, so recorded positions refer to that text. The
            // cast unboxes because only SvgColorRecord values are added, and any unlisted type
            // falls back to hex.
            var colors = colorType switch
            {
                ProcessColorType.Rgb => ProcessRgbColors(updatedSvgData, uniqueColors: false).Select(c => (SvgColorRecord)c),
                ProcessColorType.Named => ProcessNamedColors(updatedSvgData, uniqueColors: false).Select(c => (SvgColorRecord)c),
                _ => ProcessHexColors(updatedSvgData, uniqueColors: false).Select(c => (SvgColorRecord)c)
            };

            // This is the running length difference between the edited text and the scanned text,
            // added to each later record's position.
            var totalChange = 0;
            foreach (var record in colors)
            {
                // Colors missing from the map are left in place and do not shift later positions.
                if (!replacementColors.TryGetValue(record.Color, out var replacementValue)) continue;

                // Formatted as lowercase hex padded to at least six digits.
                var replacementColorText = $"#{replacementValue.Rgb:x6}";
                updatedSvgData = updatedSvgData.Remove(record.Position + totalChange, record.Length)
                    .Insert(record.Position + totalChange, replacementColorText);

                // Replacing "rgb(255,0,0)" (12 characters) with 7 characters adds -5, while
                // replacing a 4-character "#f00" adds +3.
                totalChange += replacementColorText.Length - record.Length;
            }

            return updatedSvgData;
        }

        #endregion

        #endregion
    }
}
