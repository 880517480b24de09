/*
 * Converts VoiceCategory to and from the API's snake_case category strings.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Briteza.Tts.ElevenLabs.Internal.Models.Voices
{
  internal class VoiceCategoryJsonConverter : JsonConverter<VoiceCategory>
  {
    public override VoiceCategory Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
      // Underscores are removed and case is ignored, so "high_quality" parses as HighQuality. A
      // null string or an unknown name throws JsonException.
      if (!Enum.TryParse(reader.GetString()?.Replace("_", ""), ignoreCase: true, out VoiceCategory category))
        throw new JsonException($"Could not convert \"{reader.GetString()}\" to a valid voice category.");

      return category;
    }

    public override void Write(Utf8JsonWriter writer, VoiceCategory value, JsonSerializerOptions options)
    {
      // Only HighQuality is written in snake_case; every other value is written as its enum name
      // unchanged.
      var jsonString = value == VoiceCategory.HighQuality ? "high_quality" : value.ToString();
      writer.WriteStringValue(jsonString);
    }
  }
}
