/*
 * Processes text containing triple-brace markers. ConvertMarkers rewrites the markers it knows
 * into {:...} formatting directives and then calls StripMarkers to drop every remaining {{{...}}}
 * span. The remaining helpers wrap text in markers, join strings with a divider, and turn internal
 * part-of-speech names into display text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;

namespace PelteMex.LWData
{
  public class HeritageParser
  {
    public const string StartMarker = "{{{";

    public const string EndMarker = "}}}";

    public static string StripMarkers(string text)
    {
      // Removes each non-greedy {{{...}}} span and keeps the text between them, so
      // "a{{{itl}}}b{{{/itl}}}c" becomes "abc". Since "." does not match a newline, a span
      // crossing lines stays, and so does an unclosed "{{{".
      if (string.IsNullOrEmpty(text))
        return text;

      // If the text contains neither marker, it is returned without running the regex.
      if (!text.Contains(StartMarker) &&
          !text.Contains(EndMarker))
        return text;

      var pattern = string.Format("{0}.*?{1}", StartMarker, EndMarker);
      MatchCollection matches = Regex.Matches(text, pattern, RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
      if (matches.Count <= 0)
      {
        return text;
      }

      var strippedString = new StringBuilder(text.Length);

      var lastEndIndex = 0;
      foreach (Match match in matches)
      {
        if (lastEndIndex != match.Index)
          strippedString.Append(text.Substring(lastEndIndex, match.Index - lastEndIndex));

        lastEndIndex = match.Index + match.Length;
      }

      if (lastEndIndex < text.Length)
        strippedString.Append(text.Substring(lastEndIndex));
      
      return strippedString.ToString();
    }

    public static string ConvertMarkers(string text)
    {
      // Null text throws NullReferenceException here. The replacements use single braces, so the
      // final StripMarkers call leaves them in place.
      text = text.Replace("{{{itl}}}", "{:i}").Replace("{{{/itl}}}", "{:i-}");
      text = text.Replace("{{{bld}}}", "{:b}").Replace("{{{/bld}}}", "{:b-}");
      text = text.Replace("{{{u}}}", "{:u}").Replace("{{{/u}}}", "{:u-}");
      text = text.Replace("{{{bi}}}", "{:b}{:i}").Replace("{{{/bi}}}", "{:i-}{:b-}");
      // The closing type marker is removed without any replacement, so nothing restores the face
      // afterwards.
      text = text.Replace("{{{type}}}", "{:face='Courier'}").Replace("{{{/type}}}", "");

      return StripMarkers(text);
    }

    public static string GetItalicizedText(string text)
    {
      return "{{{itl}}}" + text + "{{{/itl}}}";
    }

    public static string GetBoldedText(string text)
    {
      return "{{{bld}}}" + text + "{{{/bld}}}";
    }

    public static string GetHeadwordedText(string text)
    {
      return "{{{bld}}}{:ptSz=18}" + text + "{{{/bld}}}{:ptSz=14}";
    }

    public static string GetPauseInducer()
    {
      return "{:color=255,255,255,255}.{:color=255,0,0,0}";
    }

    public static string GetAmalgamatedText(List<string> textList, string divider)
    {
      // Needs at least one item: an empty list throws ArgumentOutOfRangeException. For example,
      // ["a","b","c"] with divider ", " gives "a, b, c".
      string amalgamatedText = textList[0];
      for (int i = 1; i < textList.Count; i++)
      {
        amalgamatedText = string.Format("{0}{1}{2}", amalgamatedText, divider, textList[i]);
      }

      return amalgamatedText;
    }

    public static string ConvertPOSEnumToReadableText(HeritagePOSEnum pos)
    {
      return ConvertInternalPOSToReadableText(pos.ToString());
    }

    public static string ConvertInternalPOSToReadableText(string pos)
    {
      switch (pos)
      {
        case "IntransitiveVerb":
          return "Verb (Intransitive)";

        case "TransitiveVerb":
          return "Verb (Transitive)";

        case "PluralNoun":
          return "Plural Noun";

        case "ProperNoun":
          return "Proper Noun";

        default:
          return pos;
      }
    }

    public static string GetReadablePOS(string compositePOS)
    {
      // Splits on '|', so "Noun|PluralNoun" gives "Noun & Plural Noun". Only an exact two-item
      // transitive and intransitive pair is merged into one verb label, keeping the order given.
      string[] posArray = compositePOS.Split('|');
      if (posArray.Length == 2)
      {
        if (posArray[0] == "TransitiveVerb" && posArray[1] == "IntransitiveVerb")
          return "Verb (Transitive & Intransitive)";

        if (posArray[0] == "IntransitiveVerb" && posArray[1] == "TransitiveVerb")
          return "Verb (Intransitive & Transitive)";
      }

      string readable = ConvertInternalPOSToReadableText(posArray[0]);
      for (int i = 1; i < posArray.Length; i++)
      {
        readable = String.Format("{0} & {1}", readable, ConvertInternalPOSToReadableText(posArray[i]));
      }
      return readable;
    }
  }
}
